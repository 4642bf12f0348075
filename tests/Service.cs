using System;
using System.Globalization;
using System.Net.Http;
using System.Text.Json;
using Xunit;

// The tests share the database that start.sh loaded, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZeusLite.Tests
{
    /// <summary>
    /// Calls the service that start.sh started; ZEUS_URL overrides the address. "{token}" in a URL becomes a token of
    /// the sample user.
    /// </summary>
    public static class Service
    {
        static readonly HttpClient client = new HttpClient
        {
            BaseAddress = new Uri(Environment.GetEnvironmentVariable("ZEUS_URL") ?? "http://127.0.0.1:8080/")
        };

        public static JsonElement Get(string url)
        {
            // each login gives a new token, so log in afresh for each call
            if (url.Contains("{token}")) url = url.Replace("{token}", Field(Result(Get("REST/v1/User?page=Start&lang=de-DE&login=user&password=dXNlcg=="))[0], "ID"));
            HttpResponseMessage r = client.GetAsync(url).Result;
            Assert.Equal(200, (int)r.StatusCode);
            return JsonDocument.Parse(r.Content.ReadAsStringAsync().Result).RootElement;
        }

        /// <summary>
        /// The Result of an answer with ErrorCode 0.
        /// </summary>
        public static JsonElement Result(JsonElement r)
        {
            Assert.True(r.GetProperty("ErrorCode").GetInt32() == 0, r.GetProperty("ErrorText").GetString());
            return r.GetProperty("Result");
        }

        /// <summary>
        /// The ErrorText of an answer with ErrorCode 1.
        /// </summary>
        public static string Error(JsonElement r)
        {
            Assert.Equal(1, r.GetProperty("ErrorCode").GetInt32());
            return r.GetProperty("ErrorText").GetString();
        }

        public static string NewCode() => "T" + Guid.NewGuid().ToString("N").Substring(0, 8);

        public static string Field(JsonElement o, string name) => o.GetProperty(name).GetString();

        /// <summary>
        /// A quantity as lang=en-US formats it.
        /// </summary>
        public static decimal Number(string s) => decimal.Parse(s, NumberStyles.Number, CultureInfo.InvariantCulture);

        /// <summary>
        /// A new package of the article with that EAN, with no location; its code.
        /// </summary>
        public static string Receive(string ean, string quantity)
        {
            string code = NewCode();
            Result(Get("REST/v1/PackageReceive?page=Receive&lang=en-US&token={token}&supply=0&code=" + code + "&ean=" + ean + "&quantity=" + quantity + "&supplyitem="));
            return code;
        }

        public static decimal Quantity(string code) =>
            Number(Field(Result(Get("REST/v1/PackageInfo?page=Info&lang=en-US&token={token}&code=" + code))[0], "Quantity"));
    }
}
