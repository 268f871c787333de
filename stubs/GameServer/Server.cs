// Stand-in for the game's server (not the real service): serves the DLC files and answers the API calls from data.json.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Web;

namespace GameServer
{
    public static class Server
    {
        /// <summary>
        /// Listens on 127.0.0.1 at the port of the DlcServer setting in Fed.json.
        /// </summary>
        public static ServerHandle Start()
        {
            string baseDir = AppContext.BaseDirectory;
            string dlcServer;
            using (JsonDocument fed = JsonDocument.Parse(File.ReadAllText(Path.Combine(baseDir, "Fed.json"))))
            {
                dlcServer = fed.RootElement.GetProperty("DlcServer").GetString();
            }
            string address = "http://127.0.0.1:" + new Uri(dlcServer).Port + "/";
            JsonDocument data = JsonDocument.Parse(File.ReadAllText(Path.Combine(baseDir, "data.json")));

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(address);
            listener.Start();
            Thread thread = new Thread(() => Accept(listener, data, Path.Combine(baseDir, "dlc")));
            thread.IsBackground = true;
            thread.Start();
            return new ServerHandle(address, listener);
        }

        private static void Accept(HttpListener listener, JsonDocument data, string dlcRoot)
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                ThreadPool.QueueUserWorkItem(_ => Handle(context, data, dlcRoot));
            }
        }

        private static void Handle(HttpListenerContext context, JsonDocument data, string dlcRoot)
        {
            HttpListenerRequest request = context.Request;
            HttpListenerResponse response = context.Response;
            string path = Uri.UnescapeDataString(request.Url.AbsolutePath);
            byte[] body = null;
            if (request.HttpMethod == "GET" && path.StartsWith("/dlc/"))
            {
                string file = Path.Combine(dlcRoot, path.Substring("/dlc/".Length).TrimStart('/'));
                if (File.Exists(file))
                {
                    body = File.ReadAllBytes(file);
                    response.ContentType = "application/octet-stream";
                }
            }
            else if (request.HttpMethod == "POST" && path == "/api")
            {
                string form;
                using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
                {
                    form = reader.ReadToEnd();
                }
                NameValueCollection fields = HttpUtility.ParseQueryString(form);
                string function = fields["function"];
                JsonElement answer;
                if (function != null && data.RootElement.TryGetProperty(function, out answer))
                {
                    body = JsonSerializer.SerializeToUtf8Bytes(answer);
                    response.ContentType = "application/json";
                }
            }

            try
            {
                if (body == null)
                {
                    response.StatusCode = 404;
                    body = Encoding.UTF8.GetBytes("not found");
                }
                response.ContentLength64 = body.Length;
                response.OutputStream.Write(body, 0, body.Length);
                response.Close();
            }
            catch (Exception)
            {
                // the client went away
            }
        }
    }

    public sealed class ServerHandle : IDisposable
    {
        private HttpListener listener;

        internal ServerHandle(string address, HttpListener listener)
        {
            Address = address;
            this.listener = listener;
        }

        /// <summary>The root address, e.g. http://127.0.0.1:18080/</summary>
        public string Address { get; private set; }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
