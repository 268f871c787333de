// Stand-in for Unity's engine (not Unity): layers, box colliders, ray and line casts, and a gravity-free Rigidbody.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct LayerMask
    {
        static readonly List<string> names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null };
        int m_Mask;

        public int value { get => m_Mask; set => m_Mask = value; }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        // Names other than the built-in ones take the user layers from 8 on, in the order they are first used.
        public static int NameToLayer(string layerName)
        {
            lock (names)
            {
                int layer = names.IndexOf(layerName);
                if (layer < 0 && names.Count < 32)
                {
                    names.Add(layerName);
                    layer = names.Count - 1;
                }
                return layer;
            }
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames)
            {
                int layer = NameToLayer(n);
                mask |= layer < 0 ? 0 : 1 << layer;
            }
            return mask;
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
    }

    // Mass 1 and no gravity: each physics step adds the forces to the velocity and moves the body by it.
    public class Rigidbody : Component
    {
        Vector3 force;

        public Vector3 velocity { get; set; }
        public bool isKinematic { get; set; }

        public void AddForce(Vector3 force) => this.force += force;

        internal void Simulate(float dt)
        {
            if (!isKinematic)
            {
                velocity += force * dt;
                transform.position += velocity * dt;
            }
            force = Vector3.zero;
        }
    }

    public class Physics
    {
        public static bool Raycast(Ray ray, float maxDistance, int layerMask) => Cast(ray.origin, ray.origin + ray.direction * Math.Min(maxDistance, 1e7f), layerMask);
        public static bool Linecast(Vector3 start, Vector3 end, int layerMask) => Cast(start, end, layerMask);

        // The segment a..b against the enabled BoxColliders of active objects in the mask, each in its transform's
        // space (slab test); a segment that starts inside a box does not hit it.
        static bool Cast(Vector3 a, Vector3 b, int layerMask)
        {
            foreach (GameObject go in Engine.objects)
            {
                foreach (Component c in go.activeInHierarchy && ((1 << go.layer) & layerMask) != 0 ? go.components : new List<Component>())
                {
                    if (!(c is BoxCollider box) || !box.enabled)
                    {
                        continue;
                    }
                    Vector3 la = go.transform.InverseTransformPoint(a) - box.center, d = go.transform.InverseTransformPoint(b) - box.center - la;
                    float t0 = 0, t1 = 1;
                    bool entered = false;
                    for (int k = 0; k < 3 && t0 <= t1; k++)
                    {
                        float h = Math.Abs(box.size[k]) / 2, e1 = (-h - la[k]) / d[k], e2 = (h - la[k]) / d[k];
                        if (Math.Abs(d[k]) < 1e-12f)
                        {
                            t1 = la[k] < -h || la[k] > h ? -1 : t1;
                            continue;
                        }
                        if (Math.Min(e1, e2) >= t0)
                        {
                            t0 = Math.Min(e1, e2);
                            entered = true;
                        }
                        t1 = Math.Min(t1, Math.Max(e1, e2));
                    }
                    if (t0 <= t1 && entered)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
