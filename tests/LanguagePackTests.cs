/*
 * Checks that LanguagePack returns the German menus and page texts under both API versions, and an
 * empty but successful pack for a language that has no texts.
 */
using System.Linq;
using System.Text.Json;
using Xunit;

namespace ZeusLite.Tests
{
    public class LanguagePackTests
    {
        [Theory]
        [InlineData("REST/v1")]
        [InlineData("REST/v1.1")]
        public void GermanPackHasMenusAndPages(string version)
        {
            // LanguagePack is called without a token, so it needs no login.
            JsonElement r = Service.Get(version + "/LanguagePack?page=Main&lang=de-DE");

            Assert.Equal(0, r.GetProperty("ErrorCode").GetInt32());
            // Flattens the List of every menu and requires exactly one entry with ID PickingList;
            // Single throws if there is none or more than one.
            JsonElement item = r.GetProperty("Menu").EnumerateArray().SelectMany(m => m.GetProperty("List").EnumerateArray())
                .Single(i => i.GetProperty("ID").GetString() == "PickingList");
            Assert.Equal("Kommissionierliste", item.GetProperty("Name").GetString());
            JsonElement page = r.GetProperty("Page").EnumerateArray().Single(p => p.GetProperty("ID").GetString() == "Main");
            Assert.Contains(page.GetProperty("List").EnumerateArray(),
                i => i.GetProperty("ID").GetString() == "NeedLogin" && i.GetProperty("Text").GetString() == "Sie sind nicht angemeldet!");
        }

        [Fact]
        public void OtherLanguageGetsEmptyPack()
        {
            // en-US has no texts, yet the call still succeeds with ErrorCode 0 and returns empty
            // Menu and Page arrays.
            JsonElement r = Service.Get("REST/v1/LanguagePack?page=Main&lang=en-US");

            Assert.Equal(0, r.GetProperty("ErrorCode").GetInt32());
            Assert.Equal(0, r.GetProperty("Menu").GetArrayLength());
            Assert.Equal(0, r.GetProperty("Page").GetArrayLength());
        }
    }
}
