/*
 * Runs GET and form POST requests on background tasks through one shared client. Each callback is
 * queued with CommonApplication.Post, so it runs on the main thread in a later Update. Download
 * returns raw bytes, and Post returns the status, code, text, cookies and headers.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace common
{
    /// <summary>
    /// HTTP calls whose callbacks run on the main thread in a later frame, since they reach Lua.
    /// </summary>
    public class WebRequest2
    {
        public class Context
        {
        }

        public delegate void PostComplete(WebExceptionStatus status, HttpStatusCode code, string payload,
            CookieCollection cookies, WebHeaderCollection headers, Context context);

        /// <summary>
        /// The handler shares this container, so cookies a server sets are sent on later requests
        /// and can be read back after a Post.
        /// </summary>
        static CookieContainer cookieJar = new CookieContainer();
        static HttpClient client = new HttpClient(new HttpClientHandler { CookieContainer = cookieJar });

        /// <summary>
        /// Hands back the body, or null when the request fails or the answer is not a success.
        /// </summary>
        public static void Download(string url, Action<byte[]> complete)
        {
            Task.Run(async () =>
            {
                byte[] body = null;
                try
                {
                    var res = await client.GetAsync(url);
                    // A non-success code such as 404 leaves body null, just as an exception does,
                    // so every failure reaches the caller as null.
                    if (res.IsSuccessStatusCode)
                    {
                        body = await res.Content.ReadAsByteArrayAsync();
                    }
                }
                catch (Exception)
                {
                }
                CommonApplication.Post(() => complete(body));
            });
        }

        /// <summary>
        /// Sends the function and the parameters form-encoded; parametersStr is appended as it is.
        /// </summary>
        public static void Post(Uri uri, string function, Dictionary<string, object> parameters, PostComplete complete,
            Context context = null, string parametersStr = "")
        {
            // Keys and values are URL-encoded; for example, function "login" with {"id": 7} gives
            // function=login&id=7. parametersStr is appended unencoded.
            var body = new StringBuilder("function=" + WebUtility.UrlEncode(function));
            if (parameters != null)
            {
                foreach (var p in parameters)
                {
                    body.Append("&" + WebUtility.UrlEncode(p.Key) + "=" + WebUtility.UrlEncode(Convert.ToString(p.Value)));
                }
            }
            if (!string.IsNullOrEmpty(parametersStr))
            {
                body.Append("&" + parametersStr);
            }

            Task.Run(async () =>
            {
                var status = WebExceptionStatus.Success;
                // The code stays 0 until a response arrives. Any exception, even while reading the
                // body, sets ConnectFailure.
                var code = (HttpStatusCode)0;
                string payload = null;
                var headers = new WebHeaderCollection();
                try
                {
                    var content = new StringContent(body.ToString(), Encoding.UTF8, "application/x-www-form-urlencoded");
                    var res = await client.PostAsync(uri, content);
                    // Unlike in Download, a non-success code here still leaves the status as
                    // Success, and the payload is still read.
                    code = res.StatusCode;
                    payload = await res.Content.ReadAsStringAsync();
                    foreach (var h in res.Headers)
                    {
                        headers.Add(h.Key, string.Join(",", h.Value));
                    }
                }
                catch (Exception)
                {
                    status = WebExceptionStatus.ConnectFailure;
                }
                var cookies = cookieJar.GetCookies(uri);
                CommonApplication.Post(() => complete(status, code, payload, cookies, headers, context));
            });
        }
    }
}
