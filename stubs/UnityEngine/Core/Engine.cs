// Stand-in for Unity's engine (not Unity): the player loop (lifecycle calls, coroutines, destroys) and its host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    // The host side: steps frames and sets what a device would report. The only non-Unity surface.
    public static class EngineHost
    {
        public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static SystemLanguage systemLanguage = SystemLanguage.English;
        public static bool isEditor = true;
        public static string persistentDataPath = Path.Combine(Path.GetTempPath(), "unity-standin-data");
        public static int graphicsShaderLevel = 50;
        public static int systemMemorySize = 4096;
        public static string deviceUniqueIdentifier = Guid.NewGuid().ToString("N");
        public static Resolution currentResolution = new Resolution { width = 1920, height = 1080 };

        // One call per frame: timed destroys, Start, FixedUpdate and physics (fixed steps due), Update,
        // coroutines, LateUpdate, end-of-frame destroys.
        public static void Step(int frames = 1)
        {
            for (int i = 0; i < frames; i++)
            {
                Engine.Frame();
            }
        }

        public static void Reset() => Engine.Reset();
        public static GameObject Prefab(GameObject go) => Engine.MakeTemplate(go);
        public static void SetMouseButton(int button, bool held) => Input.SetMouseButton(button, held);
        public static void RaiseLowMemory() => Application.CallLowMemory();
    }

    internal static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Object> endOfFrame = new List<Object>();
        static readonly List<KeyValuePair<double, Object>> timed = new List<KeyValuePair<double, Object>>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        internal static double time;
        internal static double fixedTime;
        internal static int frameCount;
        internal static bool inFixedUpdate;

        /// <summary>
        /// Each frame advances time by a fixed 1/targetFrameRate, or 1/60 when no rate is set, so
        /// at 30 fps every frame adds about 0.033 s; Unity instead measures deltaTime from real
        /// elapsed time.
        /// </summary>
        internal static float frameDeltaTime => 1f / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60);

        internal static void Register(GameObject go)
        {
            go.inScene = true;
            objects.Add(go);
        }

        // Messages are found by name on the type and its bases (any access), as Unity does.
        static MethodInfo FindMethod(Type type, string name, Type stop, int parameters)
        {
            for (Type t = type; t != null && t != stop; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name && !m.IsAbstract && !m.ContainsGenericParameters && m.GetParameters().Length == parameters)
                    {
                        return m;
                    }
                }
            }
            return null;
        }

        // Exceptions are logged and the loop goes on, as in Unity.
        static object Invoke(MethodInfo m, object target, object[] args)
        {
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        internal static object CallOn(object target, string name)
        {
            (Type, string) key = (target.GetType(), name);
            if (!methods.TryGetValue(key, out MethodInfo m))
            {
                m = methods[key] = FindMethod(key.Item1, name, target is MonoBehaviour ? typeof(MonoBehaviour) : typeof(ScriptableObject), 0);
            }
            return m == null ? null : Invoke(m, target, null);
        }

        // A method of that name with one parameter (numbers converted to its type), else one without parameters.
        internal static bool CallMessage(MonoBehaviour mb, string name, object value)
        {
            MethodInfo one = FindMethod(mb.GetType(), name, typeof(MonoBehaviour), 1), none = FindMethod(mb.GetType(), name, typeof(MonoBehaviour), 0);
            if (one != null && (value != null || none == null))
            {
                Type pt = one.GetParameters()[0].ParameterType;
                object arg = value == null ? (pt.IsValueType ? Activator.CreateInstance(pt) : null)
                    : pt.IsInstanceOfType(value) || !(value is IConvertible) ? value
                    : pt.IsEnum ? Enum.ToObject(pt, Convert.ToInt64(value)) : pt.IsPrimitive ? Convert.ChangeType(value, pt) : value;
                Invoke(one, mb, new[] { arg });
                return true;
            }
            if (none != null)
            {
                Invoke(none, mb, null);
            }
            return none != null;
        }

        // ---- activation ----

        internal static void Wake(MonoBehaviour mb)
        {
            if (!mb.awoken)
            {
                mb.awoken = true;
                CallOn(mb, "Awake");
            }
            if (!mb.destroyed && mb.m_Enabled && !mb.enabledState && mb.gameObject.activeInHierarchy)
            {
                mb.enabledState = true;
                CallOn(mb, "OnEnable");
            }
        }

        static void Disable(MonoBehaviour mb)
        {
            if (mb.enabledState)
            {
                mb.enabledState = false;
                CallOn(mb, "OnDisable");
            }
        }

        internal static void Activate(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (c is MonoBehaviour mb && !mb.destroyed && go.activeInHierarchy)
                {
                    Wake(mb);
                }
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                if (child.gameObject.m_Active && go.activeInHierarchy)
                {
                    Activate(child.gameObject);
                }
            }
        }

        // A deactivated object's behaviours get OnDisable and lose their coroutines.
        static void Deactivate(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (c is MonoBehaviour mb && !mb.destroyed)
                {
                    Disable(mb);
                    StopCoroutines(mb);
                }
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                if (child.gameObject.m_Active)
                {
                    Deactivate(child.gameObject);
                }
            }
        }

        internal static void ChangeActive(GameObject go, Action change)
        {
            bool before = go.activeInHierarchy;
            change();
            if (go.inScene && before != go.activeInHierarchy)
            {
                if (before)
                {
                    Deactivate(go);
                }
                else
                {
                    Activate(go);
                }
            }
        }

        internal static void SetEnabled(Behaviour b, bool value)
        {
            bool changed = b.m_Enabled != value;
            b.m_Enabled = value;
            if (changed && b is MonoBehaviour mb && mb.awoken && !mb.destroyed && mb.gameObject.inScene && mb.gameObject.activeInHierarchy)
            {
                if (value)
                {
                    Wake(mb);
                }
                else
                {
                    Disable(mb);
                }
            }
        }

        // ---- destroy ----

        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (t > 0)
            {
                timed.Add(new KeyValuePair<double, Object>(time + t, obj));
            }
            else
            {
                endOfFrame.Add(obj);
            }
        }

        // A GameObject leaves its parent and takes its children with it; a component goes alone.
        internal static void DestroyNow(Object obj)
        {
            if (obj == null)
            {
                return;
            }
            if (obj is GameObject go)
            {
                if (go.inScene && go.activeInHierarchy)
                {
                    Deactivate(go);
                }
                Kill(go);
                go.transform.SetParentRaw(null);
            }
            else if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour mb)
                {
                    Disable(mb);
                    StopCoroutines(mb);
                    if (mb.awoken)
                    {
                        CallOn(mb, "OnDestroy");
                    }
                }
                c.gameObject.components.Remove(c);
                c.destroyed = true;
            }
            else
            {
                obj.destroyed = true;
            }
        }

        static void Kill(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (c is MonoBehaviour mb && !mb.destroyed)
                {
                    StopCoroutines(mb);
                    if (mb.awoken)
                    {
                        CallOn(mb, "OnDestroy");
                    }
                }
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                Kill(child.gameObject);
            }
            go.destroyed = true;
            go.components.ForEach(c => c.destroyed = true);
            objects.Remove(go);
        }

        // ---- coroutines: yield null waits a frame, an IEnumerator runs nested, a Coroutine is waited for ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine co in coroutines)
            {
                if (co.owner == (object)owner)
                {
                    co.done = true;
                }
            }
        }

        static void Advance(Coroutine co)
        {
            co.lastFrame = frameCount;
            co.waitFor = null;
            co.waitUntil = 0;
            while (co.stack.Count > 0 && !co.done)
            {
                IEnumerator top = co.stack.Peek();
                try
                {
                    if (!top.MoveNext())
                    {
                        co.stack.Pop();
                        continue;
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    break;
                }
                if (top.Current is IEnumerator nested)
                {
                    co.stack.Push(nested);
                    continue;
                }
                // Any yielded value other than an IEnumerator, Coroutine or WaitForSeconds, null
                // included, resumes on the next frame here, whereas Unity gives some instructions,
                // such as WaitForEndOfFrame or WaitForFixedUpdate, their own points in the frame.
                co.waitFor = top.Current as Coroutine;
                co.waitUntil = top.Current is WaitForSeconds w ? time + w.seconds : 0;
                return;
            }
            co.done = true;
        }

        static void RunCoroutines()
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                co.done |= co.owner.destroyed;
                if (!co.done && co.lastFrame != frameCount && (co.waitFor == null || co.waitFor.done) && co.waitUntil <= time + 1e-9)
                {
                    Advance(co);
                }
            }
            coroutines.RemoveAll(c => c.done);
        }

        // ---- the frame ----

        static void Behaviours(string message, bool start)
        {
            foreach (GameObject go in objects.ToArray())
            {
                foreach (Component c in go.destroyed || !go.activeInHierarchy ? new Component[0] : go.components.ToArray())
                {
                    if (c is MonoBehaviour mb && mb.enabledState && !mb.destroyed && (mb.started || start))
                    {
                        if (!mb.started)
                        {
                            mb.started = true;
                            if (CallOn(mb, "Start") is IEnumerator routine)
                            {
                                mb.StartCoroutine(routine);
                            }
                        }
                        if (message != null && mb.enabledState && !mb.destroyed)
                        {
                            CallOn(mb, message);
                        }
                    }
                }
            }
        }

        internal static void Frame()
        {
            frameCount++;
            time += frameDeltaTime;
            foreach (KeyValuePair<double, Object> due in timed.FindAll(d => d.Key <= time + 1e-9))
            {
                timed.Remove(due);
                DestroyNow(due.Value);
            }
            Behaviours(null, true);
            while (fixedTime + Time.fixedDeltaTime <= time + 1e-9)
            {
                fixedTime += Time.fixedDeltaTime;
                inFixedUpdate = true;
                Behaviours("FixedUpdate", false);
                foreach (GameObject go in objects.ToArray())
                {
                    foreach (Component c in go.destroyed || !go.activeInHierarchy ? new Component[0] : go.components.ToArray())
                    {
                        (c as Rigidbody)?.Simulate(Time.fixedDeltaTime);
                    }
                }
                inFixedUpdate = false;
            }
            Behaviours("Update", true);
            RunCoroutines();
            Behaviours("LateUpdate", false);
            while (endOfFrame.Count > 0)
            {
                Object[] due = endOfFrame.ToArray();
                endOfFrame.Clear();
                Array.ForEach(due, DestroyNow);
            }
        }

        internal static GameObject MakeTemplate(GameObject go)
        {
            go.transform.SetParentRaw(null);
            Unregister(go);
            go.m_Active = true;
            return go;
        }

        static void Unregister(GameObject go)
        {
            go.inScene = false;
            objects.Remove(go);
            foreach (Component c in go.components)
            {
                if (c is MonoBehaviour mb)
                {
                    StopCoroutines(mb);
                }
            }
            go.transform.children.ForEach(t => Unregister(t.gameObject));
        }

        internal static void Reset()
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (go.transform.m_Parent == null || !go.transform.m_Parent.gameObject.inScene)
                {
                    DestroyNow(go);
                }
            }
            objects.ForEach(go => go.destroyed = true);
            objects.Clear();
            coroutines.Clear();
            endOfFrame.Clear();
            timed.Clear();
            time = fixedTime = 0;
            frameCount = 0;
            Time.fixedDeltaTime = 0.02f;
            Application.targetFrameRate = -1;
            Input.Clear();
            PlayerPrefs.Drop();
            Random.InitState(0);
        }
    }
}
