/*
 * Tests the package inventory endpoints against the running service: counting a package under
 * count type 1 or 2, adding up scanned EAN quantities, reading each count back by type, and
 * rejecting bad input with ErrorCode 1. Each test first receives a fresh package through
 * Service.Receive, so both of its counts start empty. It then drives the REST calls and reads the
 * counts back through PackageInventoryInfo.
 */
using System.Text.Json;
using Xunit;
using static ZeusLite.Tests.Service;

namespace ZeusLite.Tests
{
    public class InventoryTests
    {
        /// <summary>
        /// Returns the first Result row of PackageInventoryInfo for one package and count type;
        /// Service.Get replaces {token} with a fresh login token.
        /// </summary>
        static JsonElement Info(string code, string type) =>
            Result(Get("REST/v1/PackageInventoryInfo?page=Inventory&lang=en-US&token={token}&code=" + code + "&type=" + type))[0];

        [Fact]
        public void CountsOneAndTwoAreKeptApartAndReadBackByType()
        {
            // A new package of ten units with no location, so neither count type holds a value
            // yet.
            string code = Receive("5990000000011", "10");

            JsonElement p = Result(Get("REST/v1/PackageInventory?page=Inventory&lang=en-US&token={token}&code=" + code + "&location=R-01&quantity=7&type=1"))[0];
            Assert.Equal("7.00", Field(p, "Quantity"));
            Assert.Equal("R-01", Field(p, "LocationCode"));
            // Counting type 1 leaves type 2 untouched, and its Quantity is JSON null rather than a
            // string, so the test checks the ValueKind instead of calling Field.
            Assert.Equal(JsonValueKind.Null, Info(code, "2").GetProperty("Quantity").ValueKind);
            // A type 2 count at another location; the checks below show that it does not overwrite
            // the type 1 count of 7 at R-01.
            Result(Get("REST/v1/PackageInventory?page=Inventory&lang=en-US&token={token}&code=" + code + "&location=R-02&quantity=9&type=2"));

            // a package received by EAN has no expiry date
            Assert.Equal("", Field(Info(code, "1"), "Expired"));
            Assert.Equal("7.00", Field(Info(code, "1"), "Quantity"));
            Assert.Equal("R-01", Field(Info(code, "1"), "LocationCode"));
            Assert.Equal("9.00", Field(Info(code, "2"), "Quantity"));
            Assert.Equal("R-02", Field(Info(code, "2"), "LocationCode"));
            // Counts are kept apart from stock: the package still holds the 10 it was received
            // with, not 7 or 9.
            Assert.Equal(10, Quantity(code));
        }

        [Fact]
        public void ScannedEanQuantitiesAddUp()
        {
            string code = Receive("5990000000028", "10");
            string url = "REST/v1/PackageInventoryEan?page=Inventory&lang=en-US&token={token}&code=" + code + "&location=K-02&ean=5990000000028&type=2&quantity=";

            // Each scan adds to the type 2 count instead of replacing it: 1, then 1 + 2.5 = 3.50,
            // shown with two decimals under en-US.
            Assert.Equal("1.00", Field(Result(Get(url + "1"))[0], "Quantity"));
            Assert.Equal("3.50", Field(Result(Get(url + "2.5"))[0], "Quantity"));
            Assert.Equal("3.50", Field(Info(code, "2"), "Quantity"));
            Assert.Equal("K-02", Field(Info(code, "2"), "LocationCode"));
        }

        /// <summary>
        /// Each row pairs a request with part of its expected error text; P2 is a package in the
        /// loaded data and NOPE a code it lacks.
        /// </summary>
        [Theory]
        [InlineData("PackageInventory?token={token}&code=P2&location=R-01&quantity=1&type=3", "Count type 3 unknown")]
        [InlineData("PackageInventory?token={token}&code=P2&location=R-01&quantity=-1&type=1", "Quantity must be 0 or above")]
        [InlineData("PackageInventory?token={token}&code=P2&location=NOPE&quantity=1&type=1", "Location NOPE not found")]
        [InlineData("PackageInventoryEan?token={token}&code=P2&location=R-01&ean=5990000000011&quantity=1&type=1", "EAN 5990000000011 is not the article of package P2")]
        [InlineData("PackageInventoryInfo?token={token}&code=NOPE", "Package NOPE not found")]
        public void FailuresComeBackAsErrorCode1(string url, string message)
        {
            // The message is matched with Contains, so extra text around it does not fail the
            // test, and Service.Error asserts ErrorCode 1.
            Assert.Contains(message, Error(Get("REST/v1/" + url + "&page=Test&lang=de-DE")));
        }
    }
}
