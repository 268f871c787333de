// Stand-in for Unity's engine (not Unity): GameObject, its components, activation, tags and messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool inScene;
        internal bool m_Active = true;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, false)
        {
            Engine.Register(this);
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type t in components)
            {
                AddComponent(t);
            }
        }

        // Outside the scene (templates, clones being built): no lifecycle calls.
        internal GameObject(string name, bool unused)
        {
            this.name = name;
            components.Add(new Transform { m_GameObject = this });
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        /// <summary>
        /// Any int is stored as the layer here, while Unity rejects a layer outside 0 to 31 with an
        /// error.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is stored as the tag here, while Unity throws when the tag is not defined in
        /// the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool activeSelf => m_Active;
        public bool activeInHierarchy => m_Active && (transform.m_Parent == null || transform.m_Parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (value != m_Active)
            {
                Engine.ChangeActive(this, () => m_Active = value);
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        // Adds the [RequireComponent] ones first; a Transform type replaces the Transform (RectTransform).
        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent r in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (r.m_Type0 != componentType && GetComponent(r.m_Type0) == null)
                {
                    AddComponent(r.m_Type0);
                }
            }
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                return componentType.IsInstanceOfType(transform) ? transform : transform.ReplaceBy((Transform)Activator.CreateInstance(componentType, true));
            }
            Component c = (Component)Activator.CreateInstance(componentType, true);
            c.m_GameObject = this;
            components.Add(c);
            if (inScene && activeInHierarchy && c is MonoBehaviour mb)
            {
                Engine.Wake(mb);
            }
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => components.Find(type.IsInstanceOfType);
        public T GetComponentInChildren<T>() => (T)(object)Array.Find(Collect<Component>(true, false), typeof(T).IsInstanceOfType);
        public T[] GetComponentsInChildren<T>() => Collect<T>(true, false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => Collect<T>(true, includeInactive);

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.m_Parent)
            {
                Component c = t.gameObject.activeInHierarchy ? t.gameObject.GetComponent(typeof(T)) : null;
                if (c != null)
                {
                    return (T)(object)c;
                }
            }
            return default(T);
        }

        T[] Collect<T>(bool children, bool includeInactive)
        {
            List<T> list = new List<T>();
            Collect(list, children, includeInactive);
            return list.ToArray();
        }

        void Collect<T>(List<T> list, bool children, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return;
            }
            foreach (Component c in components)
            {
                if (c is T t)
                {
                    list.Add(t);
                }
            }
            foreach (Transform child in children ? transform.children : new List<Transform>())
            {
                child.gameObject.Collect(list, true, includeInactive);
            }
        }

        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);

        // Calls the method on every MonoBehaviour of an active object.
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (Component c in activeInHierarchy ? components.ToArray() : new Component[0])
            {
                received |= c is MonoBehaviour mb && !mb.destroyed && Engine.CallMessage(mb, methodName, value);
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        /// <summary>
        /// A tag that is not defined just finds nothing in this stub (null here, an empty array
        /// below), whereas Unity throws for an undefined tag.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) => Engine.objects.Find(go => go.tag == tag && go.activeInHierarchy);
        public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.objects.FindAll(go => go.tag == tag && go.activeInHierarchy).ToArray();
    }
}
