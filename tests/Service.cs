using System;
using System.Net.Http;
using System.Text.Json;
using Xunit;

namespace ZeusLite.Tests
{
    /// <summary>
    /// Calls the service that start.sh started; ZEUS_URL overrides the address.
    /// </summary>
    public static class Service
    {
        static readonly HttpClient client = new HttpClient
        {
            BaseAddress = new Uri(Environment.GetEnvironmentVariable("ZEUS_URL") ?? "http://127.0.0.1:8080/")
        };

        public static JsonElement Get(string url)
        {
            HttpResponseMessage r = client.GetAsync(url).Result;
            Assert.Equal(200, (int)r.StatusCode);
            return JsonDocument.Parse(r.Content.ReadAsStringAsync().Result).RootElement;
        }
    }
}
