/*
 * Tests the User login endpoint through Service.Get, which returns the reply as parsed JSON. A
 * good login must give ErrorCode 0, the expected Name and a fresh ID each time; a bad password
 * must give ErrorCode 1, a matching ErrorText and an empty Result.
 */
using System.Text.Json;
using Xunit;

namespace ZeusLite.Tests
{
    public class UserTests
    {
        [Fact]
        public void LoginGivesANewTokenAndTheName()
        {
            JsonElement r1 = Service.Get("REST/v1/User?page=Start&lang=de-DE&login=user&password=dXNlcg==");
            // The same login is sent twice so the test can check that each login gets a different
            // ID.
            JsonElement r2 = Service.Get("REST/v1/User?page=Start&lang=de-DE&login=user&password=dXNlcg==");

            Assert.Equal(0, r1.GetProperty("ErrorCode").GetInt32());
            JsonElement user = r1.GetProperty("Result")[0];
            Assert.Equal("Lager Benutzer", user.GetProperty("Name").GetString());
            Assert.NotEmpty(user.GetProperty("ID").GetString());
            Assert.NotEqual(user.GetProperty("ID").GetString(), r2.GetProperty("Result")[0].GetProperty("ID").GetString());
        }

        [Theory]
        [InlineData("YQ==", "Wrong login or password")]
        [InlineData("not base64!", "Base-64")]
        public void BadPasswordIsAnError(string password, string message)
        {
            // Escaping keeps the space and other characters in the password from breaking the
            // query string.
            JsonElement r = Service.Get("REST/v1/User?page=Start&lang=de-DE&login=user&password=" + System.Uri.EscapeDataString(password));

            Assert.Equal(1, r.GetProperty("ErrorCode").GetInt32());
            Assert.Contains(message, r.GetProperty("ErrorText").GetString());
            // On error, Result must still be present, as an empty array.
            Assert.Equal(0, r.GetProperty("Result").GetArrayLength());
        }
    }
}
