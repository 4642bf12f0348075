/*
 * Exercises the picking endpoints: the picking list as the oldest open order, changing an item's
 * quantity, closing an order, and ad hoc picks with or without an order. Stock is read through
 * Service.Quantity, so tests compare values before and after instead of fixed numbers. Closing an
 * order removes it from the open list, so tests that run after a close see the next order in
 * PickingList.
 */
using System.Linq;
using System.Text.Json;
using Xunit;
using static ZeusLite.Tests.Service;

namespace ZeusLite.Tests
{
    public class PickingTests
    {
        /// <summary>
        /// Returns the first Result row, which the tests treat as the order currently up for
        /// picking.
        /// </summary>
        static JsonElement PickingList() => Result(Get("REST/v1/PickingList?page=PickingList&lang=en-US&token={token}"))[0];

        /// <summary>
        /// Returns the IDs of open orders in the order v1.1 OpenPicking lists them; its first entry
        /// is expected to match PickingList.
        /// </summary>
        static string[] OpenPicking() =>
            Result(Get("REST/v1.1/OpenPicking?page=Start&lang=de-DE&token={token}")).EnumerateArray().Select(o => Field(o, "ID")).ToArray();

        /// <summary>
        /// Returns the raw answer, so a caller can assert either success or an error.
        /// </summary>
        static JsonElement SetQuantity(string itemId, string quantity) =>
            Get("REST/v1/PickingQuantity?page=PickingList&lang=en-US&token={token}&itemid=" + itemId + "&quantity=" + quantity);

        static JsonElement Close(string id) => Get("REST/v1/PickingClose?page=PickingList&lang=en-US&token={token}&id=" + id);

        [Fact]
        public void PickingListIsTheOldestOpenOrder()
        {
            JsonElement order = PickingList();

            Assert.Equal(OpenPicking().First(), Field(order, "ID"));
            Assert.NotEmpty(Field(order, "PartnerName"));
            JsonElement item = order.GetProperty("Items")[0];
            Assert.NotEmpty(Field(item, "Code"));
            Assert.NotEmpty(Field(item, "LocationCode"));
        }

        [Fact]
        public void PickingQuantityChangesTheItem()
        {
            string itemId = Field(PickingList().GetProperty("Items")[0], "ID");

            // Sets the planned quantity of the first item to 3, which en-US shows as 3.00.
            Result(SetQuantity(itemId, "3"));

            Assert.Equal("3.00", Field(PickingList().GetProperty("Items")[0], "Quantity"));
        }

        [Fact]
        public void CloseTakesTheQuantitiesOffThePackagesAndClosesTheOrder()
        {
            JsonElement order = PickingList();
            // Records each package's stock before the close and sums its picked quantity, since
            // one package can sit on several items; for example, items of 2 and 3 on package P
            // give Picked 5.
            var picked = order.GetProperty("Items").EnumerateArray()
                .GroupBy(i => Field(i, "Code"), i => Number(Field(i, "Quantity")))
                .Select(g => (Code: g.Key, Before: Quantity(g.Key), Picked: g.Sum())).ToList();

            Result(Close(Field(order, "ID")));

            // For example, a package with 12 before and 5 picked must hold 7 afterwards.
            foreach (var p in picked) Assert.Equal(p.Before - p.Picked, Quantity(p.Code));
            Assert.DoesNotContain(Field(order, "ID"), OpenPicking());
            // The closed order leaves the open list, so PickingList now shows a different order.
            Assert.NotEqual(Field(order, "ID"), Field(PickingList(), "ID"));
        }

        [Fact]
        public void CloseThatTakesMoreThanAPackageHoldsChangesNothing()
        {
            JsonElement order = PickingList();
            JsonElement item = order.GetProperty("Items")[0];
            decimal before = Quantity(Field(item, "Code"));

            // A quantity far above the package's stock makes the close fail with an error that
            // reports a holding of less than 1000000.
            Result(SetQuantity(Field(item, "ID"), "1000000"));
            Assert.Contains("less than 1000000", Error(Close(Field(order, "ID"))));
            // Puts the item back to its earlier quantity, written with a decimal point as the
            // service reads it, so later tests find the order unchanged.
            Result(SetQuantity(Field(item, "ID"), Number(Field(item, "Quantity")).ToString(System.Globalization.CultureInfo.InvariantCulture)));

            // The failed close took nothing off the package and left the order open.
            Assert.Equal(before, Quantity(Field(item, "Code")));
            Assert.Contains(Field(order, "ID"), OpenPicking());
        }

        [Fact]
        public void AdHocTakesTheQuantityOffAtOnceAndZeroTakesAll()
        {
            // A fresh package of 6 units; with no picking given, an ad hoc pick takes stock off at
            // once.
            string code = Receive("5990000000035", "6");
            string url = "REST/v1/PickingAdHoc?page=PickingAdHoc&lang=en-US&token={token}&picking=&code=" + code + "&quantity=";

            Assert.Equal("2.00", Field(Result(Get(url + "2"))[0], "Quantity"));
            Assert.Equal(4, Quantity(code));
            // An empty quantity takes everything left, here 4, leaving 0.
            Assert.Equal("4.00", Field(Result(Get(url))[0], "Quantity"));
            Assert.Equal(0, Quantity(code));
        }

        [Fact]
        public void AdHocOnAnOpenOrderAddsAnItemToIt()
        {
            string code = Receive("5990000000035", "5");
            string id = Field(PickingList(), "ID");

            // Adds a 2-unit item to the order at the top of the list; the package keeps its 5
            // units, since stock comes off only when the order is closed.
            Result(Get("REST/v1/PickingAdHoc?page=PickingAdHoc&lang=en-US&token={token}&picking=" + id + "&code=" + code + "&quantity=2"));

            Assert.Contains(PickingList().GetProperty("Items").EnumerateArray(), i => Field(i, "Code") == code && Field(i, "Quantity") == "2.00");
            Assert.Equal(5, Quantity(code));
        }

        /// <summary>
        /// Each row pairs a request with part of its error text; the first row includes P2's stock
        /// of 12, so any change to P2's stock in the shared data breaks it.
        /// </summary>
        [Theory]
        [InlineData("PickingAdHoc?token={token}&picking=0&code=P2&quantity=1000", "Package P2 holds 12, less than 1000")]
        [InlineData("PickingAdHoc?token={token}&picking=999&code=P2&quantity=1", "Picking 999 not found")]
        [InlineData("PickingQuantity?token={token}&itemid=999&quantity=1", "Picking item 999 not found")]
        [InlineData("PickingQuantity?token={token}&itemid=1&quantity=-1", "Quantity must be 0 or above")]
        [InlineData("PickingClose?token={token}&id=999", "Picking 999 not found")]
        public void FailuresComeBackAsErrorCode1(string url, string message)
        {
            Assert.Contains(message, Error(Get("REST/v1/" + url + "&page=Test&lang=de-DE")));
        }
    }
}
