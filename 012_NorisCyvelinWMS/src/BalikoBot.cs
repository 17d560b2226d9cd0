using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace Noris.Cyvelin.WMS
{
    public class BalikoBot
    {
        const string BASE_ADDRESS = "https://apiv2.balikobot.cz/";

        /// <summary>
        /// The setting (environment variable) that points the calls at another address than
        /// BASE_ADDRESS, e.g. http://127.0.0.1:8090/ for the carrier stand-in.
        /// </summary>
        public const string ADDRESS_SETTING = "BALIKOBOT_ADDRESS";

        /// <summary>
        /// Sends a JSON POST with Basic authentication and returns the raw response body whatever
        /// the status code; service is relative to BASE_ADDRESS (or the ADDRESS_SETTING address).
        /// </summary>
        public static string PostCommand(string user, string password, string service, string request)
        {
            Uri address = new Uri(Environment.GetEnvironmentVariable(ADDRESS_SETTING) ?? BASE_ADDRESS);
            string result = "";

            using (HttpClient httpClient = new HttpClient())
            {
                httpClient.BaseAddress = address;

                // Credentials are joined as user:password and base64-encoded, which is the Basic
                // scheme.
                byte[] credBin = System.Text.Encoding.ASCII.GetBytes($"{user}:{password}");
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(credBin));
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                using (StringContent content = new StringContent(request, Encoding.UTF8, "application/json"))
                {
                    // .Result blocks the caller until the response arrives.
                    using (HttpResponseMessage response = httpClient.PostAsync(service, content).Result)
                    {
                        result = response.Content.ReadAsStringAsync().Result;
                    }
                }
            }
            return result;
        }
    }
}
