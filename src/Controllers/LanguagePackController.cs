/*
 * Serves the client's interface texts as one JSON pack: menu groups, each with keyed items that
 * have a short and a long label, plus per-page tables that map keys to texts. Get puts a new
 * LangPackResult into the field res, then calls language_DE to fill it, but only when lang is
 * exactly "de-DE". language_DE reads res, so it only works after Get has set that field. The reply
 * is always HTTP 200 with JSON; if an exception occurs, the body carries ErrorCode 1 and the
 * exception message instead of a failed status.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Web.Http;
using ZeusLite.Code;

namespace ZeusLite.Controllers
{
    public class LanguagePackController : ApiController
    {
        /// <summary>
        /// Holds the pack for the current request. Web API creates a new controller instance per
        /// request, so this field is not shared between callers. It is null until Get assigns it,
        /// and language_DE would throw a NullReferenceException if it ran first.
        /// </summary>
        LangPackResult res;

        /// <summary>
        /// Adds entries and never clears them, so each call appends the complete German set again.
        /// Get calls it once on a new result. The order of the Add calls is the order in which
        /// groups and pages appear in the lists.
        /// </summary>
        private void language_DE()
        {
            // Each menu item carries a key and two German texts, a short title and a longer
            // description. The group title comes first in the ZeusMenu call.
            res.Menu.Add(new ZeusMenu("Lagerung", new ZeusMenuItem[] {
                    new ZeusMenuItem("PackageReceive", "Wareneingang", "Wareneingang mit EAN-Code"),
                    new ZeusMenuItem("PackageReceiveList", "Wareneingang", "Wareneingang mit Liste"),
                    new ZeusMenuItem("PackageReturn", "Rückkehr", "Kundenretourenmanagement"),
                    new ZeusMenuItem("PackageStore", "Lagerung", "Fracht eingelagert, überspeichern"),
                    new ZeusMenuItem("PackageRefill", "Refill-Liste", "Fracht Refill Liste") } ));
            res.Menu.Add(new ZeusMenu("Informationen",  new ZeusMenuItem[] {
                    new ZeusMenuItem("PackageInfo", "Fracht Info", "Detaillierte Informationen über Fracht"),
                    new ZeusMenuItem("PackageUnstored", "Unlager Liste", "Unlager Fracht Liste") } ));
            res.Menu.Add(new ZeusMenu("Entfernung", new ZeusMenuItem[] {
                    new ZeusMenuItem("PickingList", "Kommissionierliste", "beleglose Kommissionierung Liste"),
                    new ZeusMenuItem("Picking Ad Hoc", "Ad-hoc-Kommissionierung", "Kommissionierung ohne Geschichte") } ));
            res.Menu.Add(new ZeusMenu("Inventar", new ZeusMenuItem[] {
                    new ZeusMenuItem("PackageInventory1", "Fracht Inventar 1", "Fracht Inventar, Zählen 1"),
                    new ZeusMenuItem("PackageInventory2", "Fracht Inventar 2", "Fracht Inventar, Zählen 2"),
                    new ZeusMenuItem("PackageInventoryEan1", "EAN Inventar 1", "Fracht Inventar mit EAN-Code, Zählen 1"),
                    new ZeusMenuItem("PackageInventoryEan2", "EAN Inventar 2", "Fracht Inventar mit EAN-Code, Zählen 2") } ));
            // Each page is a page key followed by key-to-text pairs. Keys such as Recent, Package,
            // Quantity and Ok recur on several pages with the same text, and every page holds its
            // own copy, so changing a word means editing each page that uses it.
            res.Page.Add(new ZeusPage("Settings", new ZeusPageItem[] {
                    new ZeusPageItem("Settings", "Einstellungen"),
                    new ZeusPageItem("Language", "Sprache"),
                    new ZeusPageItem("Server", "Server"),
                    new ZeusPageItem("User", "Benutzer"),
                    new ZeusPageItem("Password", "Passwort"),
                    new ZeusPageItem("Login", "Einloggen"),
                    new ZeusPageItem("Download", "nachladen"),
                    new ZeusPageItem("Remove", "entfernen"),
                    new ZeusPageItem("NotFound", "Sprachdatei nicht gefunden!") } ));
            res.Page.Add(new ZeusPage("Main", new ZeusPageItem[] {
                    new ZeusPageItem("Settings", "Einstellungen"),
                    new ZeusPageItem("NeedLogin", "Sie sind nicht angemeldet!"),
                    new ZeusPageItem("DemoExpired", "Ende der Probezeit!") } ));
            res.Page.Add(new ZeusPage("PackageReceive", new ZeusPageItem[] {
                    new ZeusPageItem("PackageReceive", "Wareneingang"),
                    new ZeusPageItem("Recent", "Kurzem"),
                    new ZeusPageItem("Supply", "Versand"),
                    new ZeusPageItem("Package", "Fracht"),
                    new ZeusPageItem("Ean", "Ean8,Ean13,Ean128"),
                    new ZeusPageItem("Quantity", "Menge"),
                    new ZeusPageItem("Ok", "OK") } ));
            res.Page.Add(new ZeusPage("PackageReceiveList", new ZeusPageItem[] {
                    new ZeusPageItem("PackageReceive", "Wareneingang"),
                    new ZeusPageItem("Recent", "Kurzem"),
                    new ZeusPageItem("Supply", "Versand"),
                    new ZeusPageItem("Package", "Fracht"),
                    new ZeusPageItem("Expired", "Ablaufdatum"),
                    new ZeusPageItem("Quantity", "Menge"),
                    new ZeusPageItem("Ok", "OK") } ));
            res.Page.Add(new ZeusPage("PackageReturn", new ZeusPageItem[] {
                    new ZeusPageItem("PackageReturn", "Rückkehr"),
                    new ZeusPageItem("Recent", "Kurzem"),
                    new ZeusPageItem("Type", "Art"),
                    new ZeusPageItem("TypeText", "Rückkehr, Andere"),
                    new ZeusPageItem("Package", "Fracht"),
                    new ZeusPageItem("Quantity", "Menge"),
                    new ZeusPageItem("Ok", "OK"),
                    new ZeusPageItem("Clear", "Historische Löschen") } ));
            res.Page.Add(new ZeusPage("PackageStore", new ZeusPageItem[] {
                    new ZeusPageItem("PackageStore", "Lagerung"),
                    new ZeusPageItem("Recent", "Kurzem"),
                    new ZeusPageItem("Package", "Fracht"),
                    new ZeusPageItem("Location", "Position"),
                    new ZeusPageItem("Ok", "OK") } ));
            res.Page.Add(new ZeusPage("PackageRefill", new ZeusPageItem[] {
                    new ZeusPageItem("PackageRefill", "Refill-Liste"),
                    new ZeusPageItem("Refresh", "neu laden") } ));
            res.Page.Add(new ZeusPage("PackageUnstored", new ZeusPageItem[] {
                    new ZeusPageItem("PackageUnstored", "Unlager Liste"),
                    new ZeusPageItem("Refresh", "neu laden") } ));
            res.Page.Add(new ZeusPage("PackageInfo", new ZeusPageItem[] {
                    new ZeusPageItem("PackageInfo", "Fracht Info"),
                    new ZeusPageItem("Recent", "Kurzem"),
                    new ZeusPageItem("Package", "Fracht"),
                    new ZeusPageItem("Ok", "OK") } ));
            res.Page.Add(new ZeusPage("PickingList", new ZeusPageItem[] {
                    new ZeusPageItem("PickingList", "Kommissionierliste"),
                    new ZeusPageItem("Refresh", "neu laden"),
                    new ZeusPageItem("Close", "Zu Schließen"),
                    new ZeusPageItem("Ok", "OK"),
                    new ZeusPageItem("ChgQua", "Menge Änderung"),
                    new ZeusPageItem("AreYouSure", "Sicherheit schließt die Kommissionierliste?"),
                    new ZeusPageItem("Cancel", "Nein") } ));
            res.Page.Add(new ZeusPage("PickingAdHoc", new ZeusPageItem[] {
                    new ZeusPageItem("PickingAdHoc", "Ad-hoc-"),
                    new ZeusPageItem("Recent", "Kurzem"),
                    new ZeusPageItem("Picking", "Versand"),
                    new ZeusPageItem("Package", "Fracht"),
                    new ZeusPageItem("Quantity", "Menge"),
                    new ZeusPageItem("Ok", "OK") } ));
            res.Page.Add(new ZeusPage("PackageInventory", new ZeusPageItem[] {
                    new ZeusPageItem("PackageInventory", "Fracht Inventar"),
                    new ZeusPageItem("Recent", "Kurzem"),
                    new ZeusPageItem("Location", "Position"),
                    new ZeusPageItem("Package", "Fracht"),
                    new ZeusPageItem("Quantity", "Menge"),
                    new ZeusPageItem("Ok", "OK"),
                    new ZeusPageItem("Info", "Info") } ));
            res.Page.Add(new ZeusPage("PackageInventoryEan", new ZeusPageItem[] {
                    new ZeusPageItem("PackageInventoryEan", "EAN Inventar"),
                    new ZeusPageItem("Recent", "Kurzem"),
                    new ZeusPageItem("Location", "Position"),
                    new ZeusPageItem("Package", "Fracht"),
                    new ZeusPageItem("Ean", "Ean8,Ean13,Ean128"),
                    new ZeusPageItem("Quantity", "Menge"),
                    new ZeusPageItem("Ok", "OK") } ));
        }

        // GET: /LanguagePack/
        public HttpResponseMessage Get([FromUri] string page, [FromUri] string lang)
        {

            try
            {
                // A new result for every call, so entries from an earlier request never carry
                // over.
                res = new LangPackResult();
                // This is an exact, case-sensitive string comparison: "de-de", "de", an empty
                // value and null all skip it. In those cases this code adds no menus or pages, and
                // the result goes back as it was constructed.
                if (lang == "de-DE")
                {
                    language_DE();
                }
            }
            catch (Exception ex)
            {
                // The HTTP status stays 200, so callers must check ErrorCode, which is 1 for any
                // exception. Entries added before the failure remain in the reply.
                res.ErrorCode = 1;
                res.ErrorText = ex.Message;
            }

            // Passing a formatter to CreateResponse bypasses content negotiation, so the body is
            // JSON whatever the Accept header says.
            var jsonFormatter = new JsonMediaTypeFormatter();
            return Request.CreateResponse(HttpStatusCode.OK, res, jsonFormatter);
        }
    }
}
