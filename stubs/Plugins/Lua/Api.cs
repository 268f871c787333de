// Replaces the game's third-party Lua binding (on KeraLua): raw Lua 5.4 C API, logging hooks, attributes.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace lua
{
    /// <summary>A Lua error seen from C#; the message is the Lua message (with a Lua traceback).</summary>
    public class LuaException : Exception
    {
        public LuaException(string message) : base(message)
        {
        }
    }

    /// <summary>Logging hooks the boot assigns; null means silent.</summary>
    public static class Config
    {
        public static Action<string> Log;
        public static Action<string> LogWarning;
        public static Action<string> LogError;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class LuaScriptLoaderAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class LuaTypeLoaderAttribute : Attribute
    {
    }

    /// <summary>
    /// The Lua C API on the native library KeraLua ships (lua54). Public members are the ones the game
    /// calls; the rest is internal plumbing.
    /// </summary>
    public static class Api
    {
        const string Lib = "lua54";
        internal const int LUA_REGISTRYINDEX = -1001000;
        internal const int LUA_MULTRET = -1;
        internal const int TNONE = -1, TNIL = 0, TBOOLEAN = 1, TLIGHTUSERDATA = 2, TNUMBER = 3, TSTRING = 4,
            TTABLE = 5, TFUNCTION = 6, TUSERDATA = 7;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int lua_CFunction(IntPtr L);

        public static int lua_upvalueindex(int i) => LUA_REGISTRYINDEX - i;

        public static void lua_pushstring(IntPtr L, string s)
        {
            if (s == null)
            {
                lua_pushnil(L);
                return;
            }
            byte[] b = Encoding.UTF8.GetBytes(s);
            lua_pushlstring(L, b, (UIntPtr)b.Length);
        }

        /// <summary>
        /// Pushes a C closure whose C# exceptions become Lua errors: fn runs inside try/catch and the
        /// closure is wrapped in a Lua function that raises what the catch reports.
        /// </summary>
        public static void lua_pushcclosure(IntPtr L, lua_CFunction fn, int n)
        {
            // Unlike the C function, which only pushes the closure and works on any state, this
            // one calls the Wrap helper and so needs a state built by Lua. For any other state,
            // FromState gives null and reading its fn throws.
            pushcclosure(L, Pointer(fn, true), n);
            lua_rawgeti(L, LUA_REGISTRYINDEX, Lua.FromState(L).fn[Lua.Wrap]);
            lua_rotate(L, -2, 1);
            lua_callk(L, 1, 1, IntPtr.Zero, IntPtr.Zero);
        }

        internal static void PushRaw(IntPtr L, lua_CFunction fn) => pushcclosure(L, Pointer(fn, false), 0);

        // Every delegate handed to native code stays reachable from here for the process lifetime.
        static readonly Dictionary<(Delegate, bool), IntPtr> kept = new Dictionary<(Delegate, bool), IntPtr>();
        static readonly List<Delegate> keepAlive = new List<Delegate>();

        static IntPtr Pointer(lua_CFunction fn, bool guard)
        {
            IntPtr p;
            if (!kept.TryGetValue((fn, guard), out p))
            {
                lua_CFunction f = fn;
                if (guard)
                {
                    f = delegate (IntPtr l)
                    {
                        try
                        {
                            return fn(l);
                        }
                        catch (Exception e)
                        {
                            return Lua.Fail(l, e);
                        }
                    };
                }
                keepAlive.Add(fn);
                keepAlive.Add(f);
                kept[(fn, guard)] = p = Marshal.GetFunctionPointerForDelegate(f);
            }
            return p;
        }

        public static void lua_pop(IntPtr L, int n) => lua_settop(L, -n - 1);

        public static double lua_tonumber(IntPtr L, int idx) => lua_tonumberx(L, idx, IntPtr.Zero);

        /// <summary>String or number at idx as a string (null otherwise); a number key is not converted in place.</summary>
        public static string lua_tostring(IntPtr L, int idx)
        {
            byte[] b = ToBytes(L, idx);
            return b == null ? null : Encoding.UTF8.GetString(b);
        }

        internal static byte[] ToBytes(IntPtr L, int idx)
        {
            int t = lua_type(L, idx);
            if (t != TSTRING && t != TNUMBER)
            {
                return null;
            }
            if (t == TNUMBER)
            {
                lua_pushvalue(L, idx);
                idx = -1;
            }
            UIntPtr len;
            IntPtr p = lua_tolstring(L, idx, out len);
            byte[] b = new byte[(int)len];
            Marshal.Copy(p, b, 0, b.Length);
            if (t == TNUMBER)
            {
                lua_settop(L, -2);
            }
            return b;
        }

        [DllImport(Lib)] public static extern void lua_pushvalue(IntPtr L, int idx);
        [DllImport(Lib)] public static extern void lua_settable(IntPtr L, int idx);
        [DllImport(Lib)] public static extern void lua_pushnumber(IntPtr L, double n);
        [DllImport(Lib)] public static extern void lua_pushnil(IntPtr L);
        [DllImport(Lib)] public static extern int lua_next(IntPtr L, int idx);

        [DllImport(Lib, EntryPoint = "lua_pushcclosure")]
        static extern void pushcclosure(IntPtr L, IntPtr fn, int n);
        [DllImport(Lib)] internal static extern int lua_gettop(IntPtr L);
        [DllImport(Lib)] internal static extern void lua_settop(IntPtr L, int idx);
        [DllImport(Lib)] internal static extern void lua_rotate(IntPtr L, int idx, int n);
        [DllImport(Lib)] internal static extern int lua_type(IntPtr L, int idx);
        [DllImport(Lib)] internal static extern int lua_toboolean(IntPtr L, int idx);
        [DllImport(Lib)] internal static extern double lua_tonumberx(IntPtr L, int idx, IntPtr isnum);
        [DllImport(Lib)] internal static extern long lua_tointegerx(IntPtr L, int idx, IntPtr isnum);
        [DllImport(Lib)] internal static extern int lua_isinteger(IntPtr L, int idx);
        [DllImport(Lib)] internal static extern IntPtr lua_tolstring(IntPtr L, int idx, out UIntPtr len);
        [DllImport(Lib)] internal static extern IntPtr lua_touserdata(IntPtr L, int idx);
        [DllImport(Lib)] internal static extern IntPtr lua_tothread(IntPtr L, int idx);
        [DllImport(Lib)] internal static extern void lua_pushinteger(IntPtr L, long n);
        [DllImport(Lib)] internal static extern IntPtr lua_pushlstring(IntPtr L, byte[] s, UIntPtr len);
        [DllImport(Lib)] internal static extern void lua_pushboolean(IntPtr L, int b);
        [DllImport(Lib)] internal static extern void lua_pushlightuserdata(IntPtr L, IntPtr p);
        [DllImport(Lib)] internal static extern void lua_createtable(IntPtr L, int narr, int nrec);
        [DllImport(Lib)] internal static extern IntPtr lua_newuserdatauv(IntPtr L, UIntPtr size, int nuv);
        [DllImport(Lib)] internal static extern int lua_rawgeti(IntPtr L, int idx, long n);
        [DllImport(Lib)] internal static extern int lua_pcallk(IntPtr L, int nargs, int nres, int msgh, IntPtr ctx, IntPtr k);
        [DllImport(Lib)] internal static extern void lua_callk(IntPtr L, int nargs, int nres, IntPtr ctx, IntPtr k);
        [DllImport(Lib)] internal static extern int luaL_ref(IntPtr L, int t);
        [DllImport(Lib)] internal static extern void luaL_unref(IntPtr L, int t, int r);
        [DllImport(Lib)] internal static extern int luaL_newmetatable(IntPtr L, string name);
        [DllImport(Lib)] internal static extern void luaL_setmetatable(IntPtr L, string name);
        [DllImport(Lib)] internal static extern IntPtr luaL_testudata(IntPtr L, int idx, string name);
        [DllImport(Lib)] internal static extern int luaL_loadbufferx(IntPtr L, byte[] buf, UIntPtr size, string name, string mode);
    }
}
