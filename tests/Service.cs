using System;
using System.Net.Http;
using System.Text.Json;
using Xunit;

// The tests share the database that start.sh loaded, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZeusLite.Tests
{
    /// <summary>
    /// Calls the service that start.sh started; ZEUS_URL overrides the address. "{token}" in a URL becomes the sample
    /// user's token.
    /// </summary>
    public static class Service
    {
        static readonly HttpClient client = new HttpClient
        {
            BaseAddress = new Uri(Environment.GetEnvironmentVariable("ZEUS_URL") ?? "http://127.0.0.1:8080/")
        };
        static readonly Lazy<string> token = new Lazy<string>(() =>
            Result(Get("REST/v1/User?page=Start&lang=de-DE&login=user&password=dXNlcg=="))[0].GetProperty("ID").GetString());

        public static JsonElement Get(string url)
        {
            if (url.Contains("{token}")) url = url.Replace("{token}", token.Value);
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
    }
}
