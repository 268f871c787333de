/*
 * Tests for the Lua web helpers against the local test server and a throwaway HTTP listener. Boot
 * starts the server, reads the DLC base URL from config and loads the Lua module Tests.Web. That
 * module stores each result in its own table under the request's key. Wait steps the scene until
 * every expected key is set, so results are only checked once all requests have finished.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using federation;
using lua;
using Xunit;

namespace Game.Tests
{
    public class WebRequestTests
    {
        static LuaTable Boot(out string dlc)
        {
            Scene.StartServer();
            Scene.Boot();
            // The DLC base URL comes from the DlcServer config entry. Test URLs are built from it.
            dlc = InstanceTemplate<Fed>.instance.Eve_GetConfig("DlcServer");
            return (LuaTable)Init.luaVm.Require("Tests.Web");
        }

        static void Wait(LuaTable web, params string[] keys)
        {
            Assert.True(Scene.StepUntil(() => keys.All(k => web[k] != null)));
        }

        [Fact]
        public void DownloadLuaGivesTheBodyOrNil()
        {
            var web = Boot(out var dlc);
            // Port 1 on loopback is expected to refuse the connection, so this request stands for
            // an unreachable host.
            string index = dlc + "0.0.1/index.json", missing = dlc + "0.0.1/no", down = "http://127.0.0.1:1/";
            web.InvokeStatic("Get", index);
            web.InvokeStatic("Get", missing);
            web.InvokeStatic("Get", down);
            Wait(web, index, missing, down);
            Assert.Equal(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "dlc/0.0.1/index.json")), web[index]);
            // A missing file and an unreachable host both come back as the string "nil", not as an
            // empty body.
            Assert.Equal(new object[] { "nil", "nil" }, new[] { web[missing], web[down] });
        }

        [Fact]
        public void PostLuaSendsPairsAndAcceptsOnlyOk()
        {
            var web = Boot(out var dlc);
            // The API endpoint is derived from the DLC base URL by replacing "dlc/" with "api".
            var api = dlc.Replace("dlc/", "api");
            // Binding to port 0 lets the OS choose a free port. The probe is then stopped so the
            // HttpListener can claim that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var own = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            var http = new HttpListener();
            http.Prefixes.Add(own);
            http.Start();
            var ctx = http.GetContextAsync();
            web.InvokeStatic("Post", own, "PayCheck");
            Assert.True(ctx.Wait(5000));
            var c = ctx.Result;
            var form = new StreamReader(c.Request.InputStream).ReadToEnd();
            // The form fields are sorted because their order in the body is not fixed.
            Assert.Equal(new[] { "function=PayCheck", "id=7", "name=a+b" }, form.Split('&').OrderBy(s => s));
            // Answering with status 500 checks that any status other than OK produces a false
            // result.
            c.Response.StatusCode = 500;
            c.Response.Close();
            http.Close();

            // The listener is already closed at this point, so this request fails as well and must
            // also give "1false".
            web.InvokeStatic("Post", own, "GetPayRecords");
            web.InvokeStatic("Post", api, "GetStoreList");
            web.InvokeStatic("Post", api, "Nope");
            Wait(web, own + "PayCheck", own + "GetPayRecords", api + "GetStoreList", api + "Nope");
            // Post results are keyed by URL plus function name. A successful call is stored as
            // "2true" followed by the body.
            Assert.StartsWith("2true{\"packages\":[", (string)web[api + "GetStoreList"]);
            Assert.Equal(new object[] { "1false", "1false", "1false" }, new[] { web[own + "PayCheck"], web[own + "GetPayRecords"], web[api + "Nope"] });
        }
    }
}
