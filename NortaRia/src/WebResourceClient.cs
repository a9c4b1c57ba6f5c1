/*
 * Downloads text from URLs and sends the same headers with every request: an XML Accept header, an
 * optional Basic authorization header, and headers that describe this assembly's version, the
 * machine, the user, the OS and the runtime. Each DownloadString call builds a new
 * TimeoutWebClient so the caller's timeout applies to that request.
 */
using JalriTra;
using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using System.Text;
using System.Web;

namespace NortaRia
{
    public class WebResourceClient : IWebResourceClient
    {
        readonly Dictionary<HttpRequestHeader, string> _headers = new Dictionary<HttpRequestHeader, string>();

        public WebResourceClient()
        {
            _headers[HttpRequestHeader.Accept] = "application/xml";
            // This setting is process-wide: it limits every later ServicePointManager connection
            // in the process to TLS 1.1 and 1.2, not only this client's requests.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
        }

        public void SetBasicAuth(string user, string password)
        {
            // The user and password are joined with a colon, turned into ASCII bytes, and
            // Base64-encoded. Calling this again replaces the previous Authorization header.
            var token = Convert.ToBase64String(Encoding.ASCII.GetBytes(user + ":" + password));
            _headers[HttpRequestHeader.Authorization] = "Basic " + token;
        }

        public string DownloadString(string url, int timeout)
        {
            using (TimeoutWebClient wc = new TimeoutWebClient(timeout))
            {
                // Stored headers are copied into each new client, because a WebClient is created
                // per call.
                foreach (var header in _headers)
                    wc.Headers[header.Key] = header.Value;

                wc.Headers["X-Ep-Version"] = new AssemblyName(Assembly.GetExecutingAssembly().FullName).Version.ToString();
                wc.Headers["X-Ep-MachineName"] = Environment.MachineName;
                wc.Headers["X-Ep-UserDomainName"] = Environment.UserDomainName;
                // The user name is URL-encoded as UTF-8 so that non-ASCII names fit in a header
                // value.
                wc.Headers["X-Ep-UserName"] = HttpUtility.UrlEncode(Environment.UserName, Encoding.UTF8);
                wc.Headers["X-Ep-OSVersion"] = Environment.OSVersion.ToString();
                wc.Headers["X-Ep-RuntimeVersion"] = Environment.Version.ToString();
                return wc.DownloadString(url);
            }
        }
    }

    public class TimeoutWebClient : WebClient
    {
        readonly int timeout;
        public TimeoutWebClient(int timeout) { this.timeout = timeout; }
        protected override WebRequest GetWebRequest(Uri uri)
        {
            var request = base.GetWebRequest(uri);
            // WebRequest.Timeout is in milliseconds, so DownloadString's timeout argument is too.
            request.Timeout = this.timeout;
            return request;
        }
    }
}
