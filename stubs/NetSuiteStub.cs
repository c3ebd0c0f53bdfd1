// Stand-in for NetSuite's REST record service: takes the OAuth 1.0 signed POST of a customer
// record at the urlPost address, keeps the record and answers 204 No Content as NetSuite does.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TordaDor.Stubs
{
    public class NetSuiteStub : IDisposable
    {
        private readonly string consumerKey = ConfigurationManager.AppSettings["oauth_consumer_key"];
        private readonly string token = ConfigurationManager.AppSettings["oauth_token"];
        private readonly string consumerSecret = ConfigurationManager.AppSettings["consumer_secret"];
        public string TokenSecret = ConfigurationManager.AppSettings["token_secret"];
        public readonly List<JObject> Records = new List<JObject>();
        private readonly HttpListener listener = new HttpListener();

        public NetSuiteStub()
        {
            // Listens on the whole host and port of urlPost, so a request to any path is handled
            // as a customer create, whereas NetSuite answers only its own record paths.
            listener.Prefixes.Add(new Uri(ConfigurationManager.AppSettings["urlPost"]).GetLeftPart(UriPartial.Authority) + "/");
        }

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        Answer(listener.GetContext());
                    }
                }
                catch (Exception) when (!listener.IsListening)
                {
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }

        private void Answer(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            Dictionary<string, string> oauth = Regex.Matches(context.Request.Headers["Authorization"] ?? "", "(\\w+)=\"([^\"]*)\"")
                .Cast<Match>().ToDictionary(m => m.Groups[1].Value, m => Uri.UnescapeDataString(m.Groups[2].Value));
            string Value(string name) => oauth.TryGetValue(name, out string value) ? value : null;
            JObject record = null;
            try
            {
                record = JObject.Parse(new StreamReader(context.Request.InputStream).ReadToEnd());
            }
            catch (JsonReaderException)
            {
            }

            // Timestamp, nonce and realm are not checked here, whereas NetSuite rejects a reused
            // nonce or a stale timestamp.
            if (Value("oauth_consumer_key") != consumerKey || Value("oauth_token") != token
                || Value("oauth_signature") != Sign(context.Request, oauth))
            {
                response.StatusCode = 401;
            }
            else if (record == null)
            {
                response.StatusCode = 400;
            }
            else
            {
                lock (Records)
                {
                    Records.Add(record);
                    // The id in Location is the record's 1-based position in Records, not an id
                    // NetSuite assigns.
                    response.Headers["Location"] = context.Request.Url.GetLeftPart(UriPartial.Path) + "/" + Records.Count;
                    Console.WriteLine("Record " + Records.Count + ": " + record.ToString(Formatting.None));
                }
                response.StatusCode = 204;
            }
            response.Close();
        }

        /// <summary>
        /// RFC 5849 section 3.4: HMAC-SHA256 over the method, the base URL and the oauth_
        /// parameters but the realm and the signature, keyed with both secrets.
        /// </summary>
        private string Sign(HttpListenerRequest request, Dictionary<string, string> oauth)
        {
            string parameters = string.Join("&", oauth.Where(p => p.Key.StartsWith("oauth_") && p.Key != "oauth_signature")
                .Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value)).OrderBy(p => p, StringComparer.Ordinal));
            string baseString = request.HttpMethod.ToUpper() + "&" + Uri.EscapeDataString(request.Url.GetLeftPart(UriPartial.Path))
                + "&" + Uri.EscapeDataString(parameters);
            string key = Uri.EscapeDataString(consumerSecret) + "&" + Uri.EscapeDataString(TokenSecret);
            using (HMACSHA256 hmac = new HMACSHA256(Encoding.UTF8.GetBytes(key)))
            {
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(baseString)));
            }
        }
    }
}
