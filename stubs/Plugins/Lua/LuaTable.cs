// Replaces the game's third-party Lua binding (on KeraLua): Lua tables and functions held from C#.
using System;

namespace lua
{
    /// <summary>
    /// A registry reference. Dispose unrefs; one dropped without Dispose is unreffed later on the main
    /// thread (the finalizer only queues it). Everything is a no-op once the VM is closed.
    /// </summary>
    internal sealed class Ref : IDisposable
    {
        internal readonly Lua lua;
        internal int id;

        internal Ref(Lua lua, int id)
        {
            this.lua = lua;
            this.id = id;
        }

        internal bool Alive
        {
            get { return id > 0 && !lua.closed; }
        }

        internal void Push(IntPtr L)
        {
            if (Alive)
            {
                Api.lua_rawgeti(L, Api.LUA_REGISTRYINDEX, id);
            }
            else
            {
                Api.lua_pushnil(L);
            }
        }

        public void Dispose()
        {
            if (Alive)
            {
                Api.luaL_unref(lua.L, Api.LUA_REGISTRYINDEX, id);
            }
            id = -2;
            GC.SuppressFinalize(this);
        }

        ~Ref()
        {
            if (id > 0 && !lua.closed)
            {
                lua.dead.Enqueue(id);
            }
        }
    }

    public class LuaTable : IDisposable
    {
        internal readonly Ref r;

        internal LuaTable(Ref r)
        {
            this.r = r;
        }

        /// <summary>A new empty table in lua.</summary>
        public LuaTable(Lua lua)
        {
            Api.lua_createtable(lua.L, 0, 0);
            r = lua.PopRef();
        }

        public object this[string key]
        {
            get { return Lua.First(Call(Lua.Get, key)); }
            set { Call(Lua.Set, key, value); }
        }

        public object this[int key]
        {
            get { return Lua.First(Call(Lua.Get, key)); }
            set { Call(Lua.Set, key, value); }
        }

        /// <summary>The # operator.</summary>
        public int Length => Convert.ToInt32(Lua.First(Call(Lua.Len)) ?? 0);

        /// <summary>Pushes the table on the VM's stack.</summary>
        public void Push() => r.Push(r.lua.L);

        /// <summary>t:name(args...)</summary>
        public void Invoke(string name, params object[] args) => Call(Lua.Invoke, With(name, args));

        /// <summary>t:name(args...), first result.</summary>
        public object Invoke1(string name, params object[] args) => Lua.First(Call(Lua.Invoke, With(name, args)));

        /// <summary>t.name(args...)</summary>
        public void InvokeStatic(string name, params object[] args) => Call(Lua.InvokeStatic, With(name, args));

        /// <summary>t.name(args...), first result.</summary>
        public object InvokeStatic1(string name, params object[] args) => Lua.First(Call(Lua.InvokeStatic, With(name, args)));

        /// <summary>t.name(args...) when t.name is a function, else nothing.</summary>
        internal void Send(string name, params object[] args) => Call(Lua.Send, With(name, args));

        static object[] With(string name, object[] args)
        {
            args = args ?? new object[1];
            object[] all = new object[args.Length + 1];
            all[0] = name;
            Array.Copy(args, 0, all, 1, args.Length);
            return all;
        }

        // Calls the Boot helper in slot with (this, args...).
        object[] Call(int slot, params object[] args)
        {
            object[] all = new object[args.Length + 1];
            all[0] = this;
            Array.Copy(args, 0, all, 1, args.Length);
            return r.lua.PCall(r.lua.fn[slot], all);
        }

        public void Dispose()
        {
            r.Dispose();
        }
    }

    public class LuaFunction : IDisposable
    {
        internal readonly Ref r;

        internal LuaFunction(Ref r)
        {
            this.r = r;
        }

        /// <summary>A new LuaFunction with its own reference, to keep past the call that gave this one.</summary>
        public LuaFunction Retain()
        {
            if (!r.Alive)
            {
                return new LuaFunction(new Ref(r.lua, -2));
            }
            r.Push(r.lua.L);
            return new LuaFunction(r.lua.PopRef());
        }

        public void Invoke(params object[] args)
        {
            if (r.Alive)
            {
                r.lua.PCall(r.id, args);
            }
        }

        public void Dispose()
        {
            r.Dispose();
        }
    }
}
