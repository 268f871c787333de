// Stand-in for Unity's engine (not Unity): Instantiate, which copies a GameObject tree as Unity's serializer would.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    internal static class Cloner
    {
        static readonly Assembly engine = typeof(Object).Assembly;

        internal static Object Instantiate(Object original, Transform parent, bool worldStays)
        {
            if (original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                Object copy = original.ShallowCopy();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject root = CloneTree(source, map);
            foreach (KeyValuePair<Object, Object> kv in map)
            {
                if (kv.Key is Component c && !(c is Transform))
                {
                    if (c is Behaviour b)
                    {
                        ((Behaviour)kv.Value).m_Enabled = b.m_Enabled;
                    }
                    CopyFields(c, kv.Value, c is MonoBehaviour ? typeof(MonoBehaviour) : c is Behaviour ? typeof(Behaviour) : typeof(Component), map, 0);
                }
            }
            root.name = source.name + "(Clone)";
            if (parent != null)
            {
                root.transform.SetParent(parent, worldStays);
            }
            Enter(root);
            if (root.activeInHierarchy)
            {
                Engine.Activate(root);
            }
            return original is GameObject ? root : map[original];
        }

        static void Enter(GameObject go)
        {
            Engine.Register(go);
            foreach (Transform child in go.transform.children)
            {
                Enter(child.gameObject);
            }
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            GameObject go = new GameObject(src.name, false) { tag = src.tag, layer = src.layer, m_Active = src.m_Active };
            map[src] = go;
            Transform st = src.transform, t = go.transform;
            if (st is RectTransform srt)
            {
                t = t.ReplaceBy(new RectTransform { anchorMin = srt.anchorMin, anchorMax = srt.anchorMax, anchoredPosition = srt.anchoredPosition, sizeDelta = srt.sizeDelta, pivot = srt.pivot });
            }
            t.localPosition = st.localPosition;
            t.localRotation = st.localRotation;
            t.localScale = st.localScale;
            map[st] = t;
            foreach (Component c in src.components)
            {
                if (!(c is Transform))
                {
                    Component n = (Component)Activator.CreateInstance(c.GetType(), true);
                    n.m_GameObject = go;
                    go.components.Add(n);
                    map[c] = n;
                }
            }
            foreach (Transform child in st.children)
            {
                CloneTree(child.gameObject, map).transform.SetParentRaw(t);
            }
            return go;
        }

        // Engine types copy every field but [NonSerialized] ones; script types copy what Unity serializes (public or
        // [SerializeField] fields of serializable types). Readonly fields and UnityEvents keep the new instance's values.
        static void CopyFields(object src, object dst, Type stop, Dictionary<Object, Object> map, int depth)
        {
            for (Type t = src.GetType(); t != null && t != stop && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Listeners set up on the original's UnityEvents are therefore not carried
                    // over to the clone, unlike Unity's Instantiate, which copies persistent
                    // listeners.
                    if (f.IsNotSerialized || f.IsInitOnly || typeof(UnityEventBase).IsAssignableFrom(f.FieldType))
                    {
                        continue;
                    }
                    if (t.Assembly == engine)
                    {
                        f.SetValue(dst, CopyAny(f.GetValue(src), map));
                    }
                    else if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && Serialized(f.FieldType))
                    {
                        f.SetValue(dst, CopySerialized(f.GetValue(src), f.FieldType, map, depth));
                    }
                }
            }
        }

        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
        static Type Element(Type t) => t.IsArray ? t.GetElementType() : IsList(t) ? t.GetGenericArguments()[0] : null;

        static bool Serialized(Type t)
        {
            Type e = Element(t);
            if (e != null && Element(e) != null)
            {
                return false;
            }
            t = e ?? t;
            if (typeof(Object).IsAssignableFrom(t) || t == typeof(string) || t.IsPrimitive || t.IsEnum)
            {
                return true;
            }
            return !typeof(Delegate).IsAssignableFrom(t) && !t.IsInterface && !t.IsAbstract && !t.IsGenericType
                && ((t.IsValueType && t.Assembly == engine) || t.IsDefined(typeof(SerializableAttribute), false));
        }

        static object Remap(object v, Dictionary<Object, Object> map) => v is Object o && map.TryGetValue(o, out Object clone) ? clone : v;

        static object CopyAny(object v, Dictionary<Object, Object> map)
        {
            Type e = v == null ? null : Element(v.GetType());
            return e == null ? Remap(v, map) : CopyList((IList)v, v.GetType(), e, x => Remap(x, map));
        }

        static IList CopyList(IList v, Type t, Type e, Func<object, object> copy)
        {
            int n = v == null ? 0 : v.Count;
            IList r = t.IsArray ? Array.CreateInstance(e, n) : (IList)Activator.CreateInstance(t);
            for (int i = 0; i < n; i++)
            {
                if (t.IsArray)
                {
                    r[i] = copy(v[i]);
                }
                else
                {
                    r.Add(copy(v[i]));
                }
            }
            return r;
        }

        // As Unity's serializer: null strings, arrays, lists and serializable classes come back empty, not null.
        static object CopySerialized(object v, Type t, Dictionary<Object, Object> map, int depth)
        {
            Type e = Element(t);
            if (e != null)
            {
                return CopyList((IList)v, t, e, x => CopySerialized(x, e, map, depth));
            }
            if (typeof(Object).IsAssignableFrom(t) || t.IsValueType)
            {
                return Remap(v, map);
            }
            if (t == typeof(string) || depth >= 7)
            {
                return v ?? (t == typeof(string) ? "" : null);
            }
            object inst = Activator.CreateInstance(t, true);
            if (v != null)
            {
                CopyFields(v, inst, null, map, depth + 1);
            }
            return inst;
        }
    }
}
