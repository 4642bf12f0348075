/*
 * Loads the current picking list for a token from dsZeusPickingList and folds all rows into a
 * single ZeusPicking. The header fields come from the first row, and every row becomes one
 * ZeusPickingItem. That single picking is the only entry added to Result. Dates and quantities are
 * formatted by the culture from lang, and errors return in a 200 reply with ErrorCode 1.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Threading;
using System.Web.Http;
using System.Configuration;
using ZeusLite.Code;

namespace ZeusLite.Controllers
{
    public class PickingListController : ApiController
    {
        // GET api/<controller>
        public HttpResponseMessage Get([FromUri] string page, [FromUri] string lang, [FromUri] string token)
        {
            WebResult res = new WebResult();
            try
            {
                if ((lang != null) && (lang != ""))
                {
                    Thread.CurrentThread.CurrentCulture = new CultureInfo(lang);
                }

                using (SqlConn sc = new SqlConn())
                {
                    sc.Open(ConfigurationManager.ConnectionStrings["Database"].ConnectionString, lang);

                    string s = "EXEC dsZeusPickingList @Token";

                    ArrayList p = new ArrayList();
                    p.Add(new SqlParameter("@Token", token));

                    System.Data.DataTable dt = sc.Execute(s, p.ToArray(), true);

                    // A single picking is created before the loop and added even when no rows come
                    // back. In that case ID and PartnerName keep their defaults and Items stays
                    // empty.
                    ZeusPicking z = new ZeusPicking();

                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        // ID and PartnerName are read only from row 0. Values in later rows are
                        // not compared or used.
                        if (i == 0)
                        {
                            z.ID = dt.Rows[i]["ID"].ToString();
                            z.PartnerName = dt.Rows[i]["PartnerName"].ToString();
                        }
                        ZeusPickingItem zi = new ZeusPickingItem();
                        // Each line's own identifier comes from ItemID and is kept apart from the
                        // header ID.
                        zi.ID = dt.Rows[i]["ItemID"].ToString();
                        zi.Code = dt.Rows[i]["Code"].ToString();
                        zi.ArticleCode = dt.Rows[i]["ArticleCode"].ToString();
                        zi.ArticleName = dt.Rows[i]["ArticleName"].ToString();
                        if (dt.Rows[i]["Expired"] is DateTime)
                        {
                            zi.Expired = ((DateTime)dt.Rows[i]["Expired"]).ToString("d");
                        }
                        else
                        {
                            zi.Expired = dt.Rows[i]["Expired"].ToString();
                        }
                        // There is no DBNull check. A NULL Quantity throws, so the picking is
                        // never added to Result and the reply carries ErrorCode 1.
                        zi.Quantity = ((decimal)dt.Rows[i]["Quantity"]).ToString("N");
                        zi.LocationCode = dt.Rows[i]["LocationCode"].ToString();
                        zi.UnitCode = dt.Rows[i]["UnitCode"].ToString();
                        zi.Notes = dt.Rows[i]["Notes"].ToString();

                        z.Items.Add(zi);
                    }

                    // The result always holds one picking, not one per row.
                    res.Result.Add(z);

                    sc.Close();
                }
            }
            catch (Exception ex)
            {
                res.ErrorCode = 1;
                res.ErrorText = ex.Message;
            }

            var jsonFormatter = new JsonMediaTypeFormatter();
            return Request.CreateResponse(HttpStatusCode.OK, res, jsonFormatter);
        }

    }
}
