using System;
using System.Collections;
using System.Collections.Concurrent;
using UnityEngine;

namespace common
{
    /// <summary>
    /// Runner behaviour that lives across scenes and runs coroutines and delayed calls for plain
    /// classes. Post hands work from any thread to the main thread, run in a later Update.
    /// </summary>
    public class CommonApplication : MonoBehaviour
    {
        static CommonApplication current;

        static ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();

        public static CommonApplication Create()
        {
            if (current == null)
            {
                var go = new GameObject("_CommonApplication");
                DontDestroyOnLoad(go);
                current = go.AddComponent<CommonApplication>();
            }
            return current;
        }

        public static void DelayExecute(float seconds, Action action)
        {
            Create().StartCoroutine(Delay(seconds, action));
        }

        /// <summary>
        /// A coroutine with an owner stops once the owner is destroyed.
        /// </summary>
        public static Coroutine StartCoroutine(IEnumerator routine, object owner)
        {
            if (owner == null)
            {
                return Create().StartCoroutine(routine);
            }
            return Create().StartCoroutine(Owned(routine, owner));
        }

        public static Coroutine StartUnbreakableCoroutine(IEnumerator routine)
        {
            return Create().StartCoroutine(routine);
        }

        public static void Post(Action action)
        {
            posted.Enqueue(action);
        }

        static IEnumerator Delay(float seconds, Action action)
        {
            float end = Time.time + seconds;
            while (Time.time < end)
            {
                yield return null;
            }
            action();
        }

        static IEnumerator Owned(IEnumerator routine, object owner)
        {
            // Only an engine object can be destroyed; any other owner keeps the coroutine going.
            while (!(owner is UnityEngine.Object o && o == null) && routine.MoveNext())
            {
                yield return routine.Current;
            }
        }

        void Update()
        {
            Action action;
            while (posted.TryDequeue(out action))
            {
                action();
            }
        }
    }
}
