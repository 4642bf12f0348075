/*
 * Drives receiving, storing and returning packages, along with the open supply and refill lists,
 * against the running service and the shared loaded data, and checks the error texts of bad
 * requests. Tests that use up supply read what is left before and after, so they hold whatever
 * earlier tests already received. New packages get fresh codes from NewCode so reruns don't
 * collide. Quantities and dates are checked in the format that the lang parameter selects.
 */
using System.Linq;
using System.Text.Json;
using Xunit;
using static ZeusLite.Tests.Service;

namespace ZeusLite.Tests
{
    public class PackageTests
    {
        /// <summary>
        /// Finds the open supply item with this ID among the v1.1 OpenSupplyItem rows; Single fails
        /// if it is missing or listed twice.
        /// </summary>
        static JsonElement SupplyItem(string id) =>
            Result(Get("REST/v1.1/OpenSupplyItem?page=Receive&lang=en-US&token={token}")).EnumerateArray().Single(i => Field(i, "ID") == id);

        /// <summary>
        /// Codes of the packages that the service lists as having no location.
        /// </summary>
        static string[] Unstored() =>
            Result(Get("REST/v1/PackageUnstored?page=PackageUnstored&lang=de-DE&token={token}")).EnumerateArray().Select(p => Field(p, "Code")).ToArray();

        [Fact]
        public void OpenSupplyListsTheSupplyWithSomethingToReceive()
        {
            // Single asserts that exactly one supply has something left to receive.
            JsonElement s = Result(Get("REST/v1.1/OpenSupply?page=Start&lang=de-DE&token={token}")).EnumerateArray().Single();

            Assert.Equal("L-2026-001", Field(s, "Code"));
            Assert.Equal("Getränke Nord GmbH", Field(s, "PartnerName"));
        }

        [Fact]
        public void ReceiveOnASupplyItemOrByEanOnASupplyLowersWhatIsLeft()
        {
            // Reads what is left before receiving, so the checks hold no matter what earlier tests
            // already received.
            decimal left1 = Number(Field(SupplyItem("1"), "Quantity"));
            decimal left2 = Number(Field(SupplyItem("2"), "Quantity"));

            // Receives on supply item 1 with supply and ean left empty; the package still gets
            // article A1 and an expiry date, although neither is sent.
            JsonElement p = Result(Get("REST/v1/PackageReceive?page=Receive&lang=en-US&token={token}&supply=&code=" + NewCode() + "&ean=&quantity=5&supplyitem=1"))[0];
            Assert.Equal("A1", Field(p, "ArticleCode"));
            Assert.Equal("6/30/2027", Field(p, "Expired"));
            // Receives by EAN on supply 1 with no supply item given; the check below shows that
            // the quantity counts against supply item 2.
            Result(Get("REST/v1/PackageReceive?page=Receive&lang=en-US&token={token}&supply=1&code=" + NewCode() + "&ean=5990000000028&quantity=3&supplyitem="));

            // For example, if item 1 had 20 left, it now has 15, and item 2 drops by 3.
            Assert.Equal(left1 - 5, Number(Field(SupplyItem("1"), "Quantity")));
            Assert.Equal(left2 - 3, Number(Field(SupplyItem("2"), "Quantity")));
        }

        [Fact]
        public void ReceivedPackageIsUnstoredUntilStoredAndAgainAfterAReturn()
        {
            string code = NewCode();
            // supply=0 with an EAN receives without a supply; under de-DE, 1234.5 comes back as
            // 1.234,50, with an empty expiry date.
            JsonElement p = Result(Get("REST/v1/PackageReceive?page=Receive&lang=de-DE&token={token}&supply=0&code=" + code + "&ean=5990000000035&quantity=1234.5&supplyitem="))[0];
            Assert.Equal("A3", Field(p, "ArticleCode"));
            Assert.Equal("1.234,50", Field(p, "Quantity"));
            Assert.Equal("", Field(p, "Expired"));
            Assert.Contains(code, Unstored());

            // Storing at R-02 sets the location, which takes the package off the unstored list.
            Assert.Equal("R-02", Field(Result(Get("REST/v1/PackageStore?page=Store&lang=de-DE&token={token}&code=" + code + "&location=R-02"))[0], "LocationCode"));
            Assert.Equal("R-02", Field(Result(Get("REST/v1/PackageInfo?page=Info&lang=de-DE&token={token}&code=" + code))[0], "LocationCode"));
            Assert.DoesNotContain(code, Unstored());

            // Return type 2 adds 0.5 back, so 1234.5 + 0.5 = 1235, shown as 1.235,00; it also
            // clears the location and sets Notes to Other, so the package is unstored again.
            p = Result(Get("REST/v1/PackageReturn?page=Return&lang=de-DE&token={token}&type=2&code=" + code + "&quantity=0.5"))[0];
            Assert.Equal("1.235,00", Field(p, "Quantity"));
            Assert.Equal("Other", Field(p, "Notes"));
            Assert.Equal("", Field(p, "LocationCode"));
            Assert.Contains(code, Unstored());
        }

        [Fact]
        public void RefillListsReservePackagesOfArticlesWithNoPickingStock()
        {
            // Relies on the loaded data: P1 must be listed and P4 must not.
            string[] codes = Result(Get("REST/v1/PackageRefill?page=Refill&lang=de-DE&token={token}")).EnumerateArray().Select(p => Field(p, "Code")).ToArray();

            Assert.Contains("P1", codes);
            Assert.DoesNotContain("P4", codes);
        }

        [Fact]
        public void DatesAndQuantitiesFollowLang()
        {
            // Reads the same package P4 twice: de-DE gives day.month.year and a decimal comma,
            // while en-US gives month/day/year and a decimal point.
            JsonElement de = Result(Get("REST/v1/PackageInfo?page=Info&lang=de-DE&token={token}&code=P4"))[0];
            JsonElement en = Result(Get("REST/v1/PackageInfo?page=Info&lang=en-US&token={token}&code=P4"))[0];

            Assert.Equal("15.01.2027", Field(de, "Expired"));
            Assert.Equal("60,00", Field(de, "Quantity"));
            Assert.Equal("1/15/2027", Field(en, "Expired"));
            Assert.Equal("60.00", Field(en, "Quantity"));
        }

        /// <summary>
        /// Each row pairs a request with part of its error text. token=nobody holds no {token}, so
        /// it reaches the service as an unknown token; quantity=abc fails in PostgreSQL's numeric
        /// conversion, whose message comes back as the ErrorText, while an empty quantity is caught
        /// by the service's own check.
        /// </summary>
        [Theory]
        [InlineData("PackageInfo?token=nobody&code=P1", "Unknown token")]
        [InlineData("PackageInfo?token={token}&code=NOPE", "Package NOPE not found")]
        [InlineData("PackageStore?token={token}&code=P2&location=NOPE", "Location NOPE not found")]
        [InlineData("PackageReceive?token={token}&supply=0&code=P2&ean=5990000000011&quantity=1&supplyitem=", "Package P2 is in use")]
        [InlineData("PackageReceive?token={token}&supply=0&code=NEW&ean=5990000000011&quantity=abc&supplyitem=", "invalid input syntax for type numeric")]
        [InlineData("PackageReceive?token={token}&supply=0&code=NEW&ean=5990000000011&quantity=&supplyitem=", "Quantity must be above 0")]
        [InlineData("PackageReceive?token={token}&supply=0&code=NEW&ean=123&quantity=1&supplyitem=", "EAN 123 not found")]
        [InlineData("PackageReceive?token={token}&supply=1&code=NEW&ean=5990000000035&quantity=1&supplyitem=", "Supply 1 has nothing left to receive")]
        [InlineData("PackageReturn?token={token}&type=3&code=P2&quantity=1", "Return type 3 unknown")]
        public void FailuresComeBackAsErrorCode1(string url, string message)
        {
            Assert.Contains(message, Error(Get("REST/v1/" + url + "&page=Test&lang=de-DE")));
        }
    }
}
