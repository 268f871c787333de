/*
 * Exposes a GameObject to Lua as a table of functions that read and set its position. Setup pushes
 * this instance onto the Lua stack and builds each function as a C closure holding that value as
 * its single upvalue. Each static callback then gets its ObsAgent back from the upvalue, with no
 * lookup in Lua. Setup must run before the returned table is used.
 */
using AOT;
using lua;
using UnityEngine;

public class ObsAgent {
    public GameObject gameObject;

    public ObsAgent () {
    }

    public LuaTable Setup(GameObject gameObject) {
        this.gameObject = gameObject;
        
        Lua lua = Init.luaVm;
        System.IntPtr L = (System.IntPtr)lua;
        LuaTable t = new LuaTable(lua);

        // Stack after the next line: [this, t].
        Lua.PushObjectInternal(L, this, "object_meta");
        t.Push();

        // 设置函数
        Api.lua_pushstring(L, "GetPosition");
        // Copies the instance value, now at -3 below t and the name.
        Api.lua_pushvalue(L, -3);
        // Pops that copy into the closure as upvalue 1.
        Api.lua_pushcclosure(L, GetPosition_Lua, 1);
        // Sets t[name] = closure and pops both, leaving [this, t].
        Api.lua_settable(L, -3);

        Api.lua_pushstring(L, "GetLocalPosition");
        Api.lua_pushvalue(L, -3);
        Api.lua_pushcclosure(L, GetLocalPosition_Lua, 1);
        Api.lua_settable(L, -3);

        Api.lua_pushstring(L, "SetLocalPosition");
        Api.lua_pushvalue(L, -3);
        Api.lua_pushcclosure(L, SetLocalPosition_Lua, 1);
        Api.lua_settable(L, -3);

        Api.lua_pushstring(L, "Update");
        Api.lua_pushvalue(L, -3);
        Api.lua_pushcclosure(L, Update_Lua, 1);
        Api.lua_settable(L, -3);
        
        // Removes the instance and table, leaving the stack as Setup found it.
        Api.lua_pop(L, 2);

        return t;
    }

    /// <summary>
    /// Lets the static method be called back from native Lua code under ahead-of-time compilation.
    /// </summary>
    [MonoPInvokeCallback(typeof(Api.lua_CFunction))]
    static int GetPosition_Lua(System.IntPtr L) {
        ObsAgent agent  = (ObsAgent)Lua.ObjectAtInternal(L, Api.lua_upvalueindex(1));

        Vector3 pos = agent.gameObject.transform.position;
        Api.lua_pushnumber(L, pos.x);
        Api.lua_pushnumber(L, pos.y);
        Api.lua_pushnumber(L, pos.z);

        // Three values, x, y and z, are returned to Lua.
        return 3;
    }

    [MonoPInvokeCallback(typeof(Api.lua_CFunction))]
    static int GetLocalPosition_Lua(System.IntPtr L) {
        ObsAgent agent  = (ObsAgent)Lua.ObjectAtInternal(L, Api.lua_upvalueindex(1));

        Vector3 pos = agent.gameObject.transform.localPosition;
        Api.lua_pushnumber(L, pos.x);
        Api.lua_pushnumber(L, pos.y);
        Api.lua_pushnumber(L, pos.z);

        return 3;
    }

    [MonoPInvokeCallback(typeof(Api.lua_CFunction))]
    static int SetLocalPosition_Lua(System.IntPtr L) {
        ObsAgent agent  = (ObsAgent)Lua.ObjectAtInternal(L, Api.lua_upvalueindex(1));

        // Reads the first three arguments; lua_tonumber yields 0 for values that are not numbers.
        float x = (float)Api.lua_tonumber(L, 1);
        float y = (float)Api.lua_tonumber(L, 2);
        float z = (float)Api.lua_tonumber(L, 3);

        agent.gameObject.transform.localPosition = new Vector3(x, y, z);

        return 0;
    }

    [MonoPInvokeCallback(typeof(Api.lua_CFunction))]
    static int Update_Lua(System.IntPtr L) {
        ObsAgent agent  = (ObsAgent)Lua.ObjectAtInternal(L, Api.lua_upvalueindex(1));


        return 0;
    }
}
