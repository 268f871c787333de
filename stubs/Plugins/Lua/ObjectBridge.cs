// Replaces the game's third-party Lua binding (on KeraLua): C# objects, types and methods seen from Lua.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace lua
{
    public partial class Lua
    {
        // A userdata holds an index into objects; __gc frees the slot.
        static readonly List<object> objects = new List<object>();
        static readonly Stack<int> freeIds = new Stack<int>();
        static readonly Api.lua_CFunction[] raw = { Index, NewIndex, Call, Gc, Eq, ToStr, Import, Search };
        static readonly Dictionary<(Type, string, bool), object> members = new Dictionary<(Type, string, bool), object>();

        /// <summary>A type from import: static members with a dot, its constructors by calling it.</summary>
        sealed class StaticType
        {
            internal Type type;

            public override string ToString() => "type " + type.FullName;
        }

        /// <summary>Same-named methods: static ones take arguments from index 2, instance ones their object.</summary>
        sealed class MethodGroup
        {
            internal string name;
            internal bool isStatic;
            internal MethodBase[] methods;

            public override string ToString() => "method " + name;
        }

        /// <summary>Pushes a C# object as full userdata (an index into the object table) with the named metatable.</summary>
        public static void PushObjectInternal(IntPtr L, object o, string metatable)
        {
            if (o == null)
            {
                Api.lua_pushnil(L);
                return;
            }
            int id = freeIds.Count > 0 ? freeIds.Pop() : objects.Count;
            if (id == objects.Count)
            {
                objects.Add(o);
            }
            objects[id] = o;
            Marshal.WriteInt32(Api.lua_newuserdatauv(L, (UIntPtr)4, 0), id);
            Api.luaL_setmetatable(L, metatable);
        }

        /// <summary>The C# object of the userdata at index (upvalue pseudo-indices work), or null.</summary>
        public static object ObjectAtInternal(IntPtr L, int index)
        {
            IntPtr p = Api.luaL_testudata(L, index, ObjectMeta);
            return p == IntPtr.Zero ? null : objects[Marshal.ReadInt32(p)];
        }

        static object Unwrap(object o) => o is StaticType st ? st.type : o;

        static bool IsNumeric(Type t) => t.IsPrimitive && t != typeof(bool) && t != typeof(IntPtr) && t != typeof(UIntPtr) || t == typeof(decimal);

        /// <summary>How well the Lua value at i fits type t: -1 not at all, higher is better.</summary>
        static int Score(IntPtr L, int i, Type t)
        {
            t = t.IsByRef ? t.GetElementType() : t;
            Type u = Nullable.GetUnderlyingType(t) ?? t;
            int any = t == typeof(object) ? 1 : -1;
            switch (Api.lua_type(L, i))
            {
                case Api.TNONE: case Api.TNIL:
                    return !t.IsValueType || u != t ? 1 : -1;
                case Api.TBOOLEAN:
                    return u == typeof(bool) ? 3 : any;
                case Api.TNUMBER:
                    return IsNumeric(u) || u.IsEnum ? 3 : u == typeof(string) ? 0 : any;
                case Api.TSTRING:
                    return u == typeof(string) ? 3 : u == typeof(byte[]) ? 2 : u.IsEnum ? 1 : any;
                case Api.TTABLE:
                    return u == typeof(LuaTable) ? 3 : any;
                case Api.TFUNCTION:
                    return u == typeof(LuaFunction) ? 3 : any;
                default:
                    object v = Unwrap(ObjectAtInternal(L, i));
                    return v == null ? -1 : v.GetType() == u ? 3 : u.IsInstanceOfType(v) ? 2 : -1;
            }
        }

        /// <summary>The Lua value at i converted to C# type t.</summary>
        static object ToCs(IntPtr L, int i, Type t)
        {
            t = t.IsByRef ? t.GetElementType() : t;
            Type u = Nullable.GetUnderlyingType(t) ?? t;
            int lt = Api.lua_type(L, i);
            if (lt <= Api.TNIL)
            {
                return t.IsValueType && u == t ? Activator.CreateInstance(t) : null;
            }
            if (u == typeof(string) && (lt == Api.TSTRING || lt == Api.TNUMBER))
            {
                return Api.lua_tostring(L, i);
            }
            if (u == typeof(byte[]) && lt == Api.TSTRING)
            {
                return Api.ToBytes(L, i);
            }
            if (u == typeof(bool))
            {
                return Api.lua_toboolean(L, i) != 0;
            }
            if (u.IsEnum)
            {
                return lt == Api.TSTRING ? Enum.Parse(u, Api.lua_tostring(L, i)) : Enum.ToObject(u, (long)Api.lua_tonumber(L, i));
            }
            if (IsNumeric(u) && lt == Api.TNUMBER)
            {
                return Convert.ChangeType(Api.lua_isinteger(L, i) != 0 ? (object)Api.lua_tointegerx(L, i, IntPtr.Zero) : Api.lua_tonumber(L, i), u);
            }
            object v = ValueAt(L, i);
            if (v == null || u.IsInstanceOfType(v))
            {
                return v;
            }
            if (v is IConvertible && typeof(IConvertible).IsAssignableFrom(u))
            {
                return Convert.ChangeType(v, u);
            }
            throw new InvalidCastException("cannot convert a Lua " + v.GetType().Name + " to " + t.Name);
        }

        /// <summary>A MethodGroup, FieldInfo, PropertyInfo or nested Type named name, or null (cached).</summary>
        static object FindMember(Type t, string name, bool isStatic)
        {
            object m;
            if (!members.TryGetValue((t, name, isStatic), out m))
            {
                BindingFlags flags = BindingFlags.Public | (isStatic ? BindingFlags.Static | BindingFlags.FlattenHierarchy : BindingFlags.Instance);
                MethodBase[] ms = t.GetMethods(flags).Where(x => x.Name == name && !x.IsGenericMethodDefinition).ToArray();
                m = ms.Length > 0 ? new MethodGroup { name = name, isStatic = isStatic, methods = ms }
                    : (object)t.GetField(name, flags)
                    ?? (object)t.GetProperties(flags).FirstOrDefault(p => p.Name == name && p.GetIndexParameters().Length == 0)
                    ?? (isStatic ? t.GetNestedType(name, BindingFlags.Public) : null);
                members[(t, name, isStatic)] = m;
            }
            return m;
        }

        /// <summary>The one-parameter indexer that best fits the key at index 2, or null.</summary>
        static PropertyInfo FindIndexer(IntPtr L, Type t)
        {
            return t.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetIndexParameters().Length == 1)
                .Select(p => (p, s: Score(L, 2, p.GetIndexParameters()[0].ParameterType)))
                .Where(x => x.s >= 0).OrderByDescending(x => x.s).Select(x => x.p).FirstOrDefault();
        }

        // __index(o, k) and __newindex(o, k, v): fields, properties, method groups, nested types, indexers.
        static int Index(IntPtr L) => Access(L, false);

        static int NewIndex(IntPtr L) => Access(L, true);

        static int Access(IntPtr L, bool write)
        {
            try
            {
                object o = ObjectAtInternal(L, 1);
                StaticType st = o as StaticType;
                Type t = st != null ? st.type : o.GetType();
                object target = st != null ? null : o;
                object m = Api.lua_type(L, 2) == Api.TSTRING ? FindMember(t, Api.lua_tostring(L, 2), st != null) : null;
                bool num = Api.lua_type(L, 2) == Api.TNUMBER;
                PropertyInfo ix = m == null && st == null && !(o is Array) ? FindIndexer(L, t) : null;
                object key = ix != null ? ToCs(L, 2, ix.GetIndexParameters()[0].ParameterType) : null;
                if (write)
                {
                    if (m is FieldInfo f)
                    {
                        f.SetValue(target, ToCs(L, 3, f.FieldType));
                    }
                    else if (m is PropertyInfo p)
                    {
                        p.SetValue(target, ToCs(L, 3, p.PropertyType));
                    }
                    else if (num && o is Array a)
                    {
                        a.SetValue(ToCs(L, 3, t.GetElementType()), (int)Api.lua_tonumber(L, 2));
                    }
                    else if (m == null && ix != null && ix.CanWrite)
                    {
                        ix.SetValue(o, ToCs(L, 3, ix.PropertyType), new[] { key });
                    }
                    else
                    {
                        throw new MissingMemberException(t.Name + " has no writable member " + Api.lua_tostring(L, 2));
                    }
                    return 0;
                }
                Push(L, m is FieldInfo fi ? fi.GetValue(target)
                    : m is PropertyInfo pi ? pi.GetValue(target)
                    : m is Type nt ? new StaticType { type = nt }
                    : m != null ? m
                    : num && o is Array arr ? arr.GetValue((int)Api.lua_tonumber(L, 2))
                    : ix != null ? ix.GetValue(o, new[] { key }) : null);
                return 1;
            }
            catch (Exception e)
            {
                return Fail(L, e);
            }
        }

        // __call(o, ...): a static method group (arguments from index 2), an instance one (its object at 2,
        // arguments from 3, as obj:Method(...)), a type (constructor) or a delegate.
        static int Call(IntPtr L)
        {
            try
            {
                object o = ObjectAtInternal(L, 1);
                int top = Api.lua_gettop(L), first = 2;
                object target = null;
                MethodBase[] cands;
                if (o is MethodGroup g)
                {
                    cands = g.methods;
                    if (!g.isStatic)
                    {
                        target = Unwrap(ObjectAtInternal(L, 2));
                        if (target == null)
                        {
                            throw new ArgumentException("instance method " + g.name + " needs its object: call it with ':'");
                        }
                        first = 3;
                    }
                }
                else if (o is StaticType st)
                {
                    if (st.type.IsValueType && top == 1)
                    {
                        Push(L, Activator.CreateInstance(st.type));
                        return 1;
                    }
                    cands = st.type.GetConstructors();
                }
                else if (o is Delegate)
                {
                    target = o;
                    cands = new MethodBase[] { o.GetType().GetMethod("Invoke") };
                }
                else
                {
                    throw new InvalidOperationException("attempt to call a " + o.GetType().Name + " value");
                }
                object[] args;
                MethodBase m = Resolve(L, cands, first, top, out args);
                object r = m is ConstructorInfo c ? c.Invoke(args) : m.Invoke(target, args);
                if (m is MethodInfo mi && mi.ReturnType == typeof(void))
                {
                    return 0;
                }
                Push(L, r);
                return 1;
            }
            catch (Exception e)
            {
                return Fail(L, e);
            }
        }

        /// <summary>Picks the overload that best fits the Lua arguments first..top and converts them;
        /// missing optional parameters take their defaults, missing reference ones null.</summary>
        static MethodBase Resolve(IntPtr L, MethodBase[] cands, int first, int top, out object[] args)
        {
            int nargs = top - first + 1, bestScore = -1;
            MethodBase best = null;
            foreach (MethodBase m in cands)
            {
                ParameterInfo[] ps = m.GetParameters();
                int s = nargs > ps.Length ? -1 : 0;
                for (int i = 0; i < ps.Length && s >= 0; i++)
                {
                    int k = i < nargs ? Score(L, first + i, ps[i].ParameterType) : ps[i].IsOptional || !ps[i].ParameterType.IsValueType ? 0 : -1;
                    s = k < 0 ? -1 : s + k;
                }
                if (s > bestScore)
                {
                    best = m;
                    bestScore = s;
                }
            }
            if (best == null)
            {
                throw new ArgumentException("no overload of " + (cands.Length > 0 ? cands[0].Name : "?") + " takes these " + nargs + " arguments");
            }
            ParameterInfo[] bp = best.GetParameters();
            args = new object[bp.Length];
            for (int i = 0; i < bp.Length; i++)
            {
                Type pt = bp[i].ParameterType;
                args[i] = i < nargs ? ToCs(L, first + i, pt)
                    : !bp[i].IsOptional ? null
                    : !bp[i].HasDefaultValue ? Type.Missing
                    : bp[i].DefaultValue ?? (pt.IsValueType ? Activator.CreateInstance(pt) : null);
            }
            return best;
        }

        static int Gc(IntPtr L)
        {
            IntPtr p = Api.luaL_testudata(L, 1, ObjectMeta);
            if (p != IntPtr.Zero)
            {
                int id = Marshal.ReadInt32(p);
                objects[id] = null;
                freeIds.Push(id);
            }
            return 0;
        }

        static int Eq(IntPtr L)
        {
            bool eq;
            try
            {
                eq = Equals(ObjectAtInternal(L, 1), ObjectAtInternal(L, 2));
            }
            catch (Exception)
            {
                eq = false;
            }
            Api.lua_pushboolean(L, eq ? 1 : 0);
            return 1;
        }

        static int ToStr(IntPtr L)
        {
            try
            {
                Api.lua_pushstring(L, (ObjectAtInternal(L, 1) ?? "null").ToString());
                return 1;
            }
            catch (Exception e)
            {
                return Fail(L, e);
            }
        }

        // import(typeName): the type through typeLoader, or nil.
        static int Import(IntPtr L)
        {
            try
            {
                string name = Api.lua_tostring(L, 1);
                Type t = typeLoader != null ? typeLoader(name) : Type.GetType(name);
                PushObjectInternal(L, t == null ? null : new StaticType { type = t }, ObjectMeta);
                return 1;
            }
            catch (Exception e)
            {
                return Fail(L, e);
            }
        }

        // package.searchers[2]: a module through scriptLoader, its chunk named by the path it gives.
        static int Search(IntPtr L)
        {
            try
            {
                string name = Api.lua_tostring(L, 1), path = null;
                byte[] code = scriptLoader == null ? null : scriptLoader(name, out path);
                if (code == null)
                {
                    Config.LogError?.Invoke("cannot find Lua module '" + name + "'");
                    Api.lua_pushstring(L, "\n\tno module '" + name + "' from Lua.scriptLoader");
                    return 1;
                }
                if (code.Length >= 3 && code[0] == 0xEF && code[1] == 0xBB && code[2] == 0xBF)
                {
                    code = code.Skip(3).ToArray();
                }
                path = string.IsNullOrEmpty(path) ? name : path;
                if (Api.luaL_loadbufferx(L, code, (UIntPtr)code.Length, "@" + path, null) != 0)
                {
                    throw new LuaException("error loading module '" + name + "' from '" + path + "':\n\t" + Api.lua_tostring(L, -1));
                }
                Api.lua_pushstring(L, path);
                return 2;
            }
            catch (Exception e)
            {
                return Fail(L, e);
            }
        }
    }
}
