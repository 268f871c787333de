// Replaces the game's third-party Lua binding (on KeraLua): the VM, calls into Lua and value conversion.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace lua
{
    /// <summary>
    /// One Lua 5.4 state: `require` finds modules through scriptLoader, the global `import(name)` gives a
    /// C# type through typeLoader, C# objects are userdata with the metatable "object_meta". Main thread only.
    /// </summary>
    public partial class Lua
    {
        public delegate byte[] ScriptLoaderDelegate(string name, out string path);

        public static ScriptLoaderDelegate scriptLoader;
        public static Func<string, Type> typeLoader;

        const int REG = Api.LUA_REGISTRYINDEX;
        const string ObjectMeta = "object_meta";

        // C# functions called from Lua report a failure by returning (sentinel, message) and these Lua
        // wrappers raise it, so no Lua error (longjmp) ever crosses managed frames.
        const string Boot = @"
local E, meta, index, newindex, call, gc, eq, tostr, import, search = ...
local error, select, type = error, select, type
local function check(...)
    if ... == E then error(select(2, ...), 2) end
    return ...
end
meta.__index = function(o, k) return check(index(o, k)) end
meta.__newindex = function(o, k, v) return check(newindex(o, k, v)) end
meta.__call = function(...) return check(call(...)) end
meta.__tostring = function(o) return check(tostr(o)) end
meta.__eq, meta.__gc = eq, gc
_G.import = function(name) return check(import(name)) end
local searchers = package.searchers
searchers[2] = function(name) return check(search(name)) end
for i = #searchers, 3, -1 do searchers[i] = nil end
local function field(t, k)
    local f = t[k]
    if f == nil then error(""attempt to call a nil value (field '"" .. tostring(k) .. ""')"", 0) end
    return f
end
return debug.traceback, require,
    function(f) return function(...) return check(f(...)) end end,
    function(t, k) return t[k] end,
    function(t, k, v) t[k] = v end,
    function(t) return #t end,
    function(t, k, ...) return field(t, k)(t, ...) end,
    function(t, k, ...) return field(t, k)(...) end,
    function(t, k, ...) local f = t[k] if type(f) == 'function' then return f(...) end end
";
        // Registry slots of the functions Boot returns, in order.
        internal const int Traceback = 0, RequireFn = 1, Wrap = 2, Get = 3, Set = 4, Len = 5, Invoke = 6, InvokeStatic = 7, Send = 8;

        static readonly Dictionary<IntPtr, Lua> states = new Dictionary<IntPtr, Lua>();
        static readonly IntPtr sentinel = Marshal.AllocHGlobal(1);

        readonly KeraLua.Lua state;
        internal readonly IntPtr L;
        internal readonly int[] fn = new int[9];
        internal readonly ConcurrentQueue<int> dead = new ConcurrentQueue<int>();
        internal bool closed;

        internal Lua()
        {
            state = new KeraLua.Lua(true);
            L = state.Handle;
            states[L] = this;
            Api.luaL_newmetatable(L, ObjectMeta);
            byte[] boot = Encoding.UTF8.GetBytes(Boot);
            Api.luaL_loadbufferx(L, boot, (UIntPtr)boot.Length, "=binding", null);
            Api.lua_pushlightuserdata(L, sentinel);
            Api.lua_pushvalue(L, 1);
            foreach (Api.lua_CFunction f in raw)
            {
                Api.PushRaw(L, f);
            }
            // Boot replaces package.searchers[2] and removes every searcher after it. Unlike
            // standard Lua, require then finds only package.preload entries and what scriptLoader
            // returns, with no lookup on package.path or package.cpath.
            if (Api.lua_pcallk(L, 2 + raw.Length, fn.Length, 0, IntPtr.Zero, IntPtr.Zero) != 0)
            {
                throw new LuaException(Api.lua_tostring(L, -1));
            }
            for (int i = fn.Length - 1; i >= 0; i--)
            {
                fn[i] = Api.luaL_ref(L, REG);
            }
            Api.lua_settop(L, 0);
        }

        public static implicit operator IntPtr(Lua lua) => lua == null ? IntPtr.Zero : lua.L;

        internal void Close()
        {
            if (!closed)
            {
                closed = true;
                state.Close();
                states.Remove(L);
            }
        }

        /// <summary>require(name), converted (a module table comes back as a LuaTable the caller owns).</summary>
        public object Require(string name) => First(PCall(fn[RequireFn], name));

        /// <summary>The value at a stack index of this state, converted.</summary>
        public object ValueAt(int index) => ValueAt(L, index);

        internal static object First(object[] r) => r != null && r.Length > 0 ? r[0] : null;

        /// <summary>Calls the function in registry slot fnRef; a Lua error becomes a LuaException.</summary>
        internal object[] PCall(int fnRef, params object[] args)
        {
            if (closed)
            {
                return null;
            }
            Drain();
            args = args ?? new object[1];
            int top = Api.lua_gettop(L);
            Api.lua_rawgeti(L, REG, fn[Traceback]);
            Api.lua_rawgeti(L, REG, fnRef);
            try
            {
                foreach (object a in args)
                {
                    Push(L, a);
                }
            }
            catch
            {
                Api.lua_settop(L, top);
                throw;
            }
            if (Api.lua_pcallk(L, args.Length, Api.LUA_MULTRET, top + 1, IntPtr.Zero, IntPtr.Zero) != 0)
            {
                string msg = Api.lua_tostring(L, -1) ?? "(error object is not a string)";
                Api.lua_settop(L, top);
                throw new LuaException(msg);
            }
            object[] res = new object[Api.lua_gettop(L) - top - 1];
            for (int i = 0; i < res.Length; i++)
            {
                res[i] = ValueAt(L, top + 2 + i);
            }
            Api.lua_settop(L, top);
            return res;
        }

        internal Ref PopRef() => PopRef(L);

        /// <summary>Pops the top of thread l (of this state) into a registry reference.</summary>
        internal Ref PopRef(IntPtr l)
        {
            Drain();
            return new Ref(this, Api.luaL_ref(l, REG));
        }

        // Unrefs what finalizers of dropped Refs queued.
        void Drain()
        {
            int id;
            while (dead.TryDequeue(out id))
            {
                Api.luaL_unref(L, REG, id);
            }
        }

        /// <summary>The Lua of a state or of one of its coroutines.</summary>
        internal static Lua FromState(IntPtr L)
        {
            Lua lua;
            if (!states.TryGetValue(L, out lua))
            {
                Api.lua_rawgeti(L, REG, 1);
                states.TryGetValue(Api.lua_tothread(L, -1), out lua);
                Api.lua_settop(L, -2);
            }
            return lua;
        }

        internal static object ValueAt(IntPtr L, int i)
        {
            switch (Api.lua_type(L, i))
            {
                case Api.TBOOLEAN:
                    return Api.lua_toboolean(L, i) != 0;
                case Api.TNUMBER:
                    double d = Api.lua_isinteger(L, i) != 0 ? Api.lua_tointegerx(L, i, IntPtr.Zero) : Api.lua_tonumberx(L, i, IntPtr.Zero);
                    return d == Math.Floor(d) && d >= int.MinValue && d <= int.MaxValue ? (object)(int)d : d;
                case Api.TSTRING:
                    return Api.lua_tostring(L, i);
                case Api.TTABLE:
                    Api.lua_pushvalue(L, i);
                    return new LuaTable(FromState(L).PopRef(L));
                case Api.TFUNCTION:
                    Api.lua_pushvalue(L, i);
                    return new LuaFunction(FromState(L).PopRef(L));
                case Api.TUSERDATA:
                    return Unwrap(ObjectAtInternal(L, i));
                case Api.TLIGHTUSERDATA:
                    return Api.lua_touserdata(L, i);
                default:
                    return null;
            }
        }

        internal static void Push(IntPtr L, object o)
        {
            switch (o)
            {
                case null:
                    Api.lua_pushnil(L);
                    break;
                case bool b:
                    Api.lua_pushboolean(L, b ? 1 : 0);
                    break;
                case string s:
                    Api.lua_pushstring(L, s);
                    break;
                case byte[] bytes:
                    Api.lua_pushlstring(L, bytes, (UIntPtr)bytes.Length);
                    break;
                case LuaTable t:
                    t.r.Push(L);
                    break;
                case LuaFunction f:
                    f.r.Push(L);
                    break;
                case float _: case double _: case decimal _:
                    Api.lua_pushnumber(L, Convert.ToDouble(o));
                    break;
                case ulong u:
                    Api.lua_pushinteger(L, unchecked((long)u));
                    break;
                case Enum _: case int _: case long _: case short _: case byte _: case sbyte _: case ushort _: case uint _: case char _:
                    Api.lua_pushinteger(L, Convert.ToInt64(o));
                    break;
                default:
                    PushObjectInternal(L, o, ObjectMeta);
                    break;
            }
        }

        /// <summary>Reports a C# exception to the Lua wrapper of the running function, which raises it.</summary>
        internal static int Fail(IntPtr L, Exception e)
        {
            while (e is System.Reflection.TargetInvocationException && e.InnerException != null)
            {
                e = e.InnerException;
            }
            Api.lua_pushlightuserdata(L, sentinel);
            Api.lua_pushstring(L, e.Message);
            return 2;
        }
    }
}
