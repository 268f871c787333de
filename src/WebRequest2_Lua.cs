using System;
using System.Collections.Generic;
using System.Net;
using common;
using lua;
using SimpleJSON;
using federation;

public class WebRequest2_Lua {
    public static void Download_Lua(string url, LuaFunction complete) {
        // The retained callback is invoked once when the download completes, then disposed.
        var localComplete = complete.Retain();
        WebRequest2.Download(url, r => {
            localComplete.Invoke(r);
            localComplete.Dispose();
        });
    }

    public static void Post_Lua(
        string url,
        string function,
        LuaTable parameter,
        LuaFunction complete,
        WebRequest2.Context context = null,
        string parametersStr = "")
    {
        var parameterDict = new Dictionary<string, object>();
        if (parameter != null) {
            var vm = Init.luaVm;
            // Walks the table on the Lua stack: nil seeds lua_next, each pass pops the value and
            // keeps the key for the next step, and the last pop removes the table. The key is
            // read from a copy, so a number key is not turned into a string in place.
            parameter.Push();
            Api.lua_pushnil(vm);
            while (Api.lua_next(vm, -2) != 0) {
                Api.lua_pushvalue(vm, -2);
                var key = Api.lua_tostring(vm, -1);
                Api.lua_pop(vm, 1);
                var value = vm.ValueAt(-1);
                // Keys are converted to strings, so keys 1 and "1" in one table collide and Add
                // throws.
                parameterDict.Add(key, value);
                Api.lua_pop(vm, 1);
            }
            Api.lua_pop(vm, 1);
        }

        var localComplete = complete.Retain();
        WebRequest2.Post(new Uri(url), function, parameterDict,
            (s, resCode, payload, cookies, headers, localContext) => {
                // True and the payload text only for transport success plus HTTP 200; any other
                // outcome calls back with false alone.
                if (s == WebExceptionStatus.Success && resCode == HttpStatusCode.OK) {
                    localComplete.Invoke(true, payload.ToString());
                } else {
                    localComplete.Invoke(false);
                }
                localComplete.Dispose();
            },
            context, parametersStr);
    }
}
