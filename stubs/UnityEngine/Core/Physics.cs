// Stand-in for Unity's engine (not Unity): layers, box colliders, ray and line casts, and a Rigidbody that falls under
// gravity and is kept out of other box colliders (no rotation, friction, bounce or other shapes).
using System;
using System.Collections.Generic;
using System.Linq;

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
        public bool isTrigger { get; set; }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
    }

    // Mass 1: each physics step adds the forces and gravity to the velocity, moves the body by it, then pushes its box
    // colliders out of the other solid ones, each pair along the world axis of least overlap, stopping that velocity part.
    public class Rigidbody : Component
    {
        static readonly Vector3 gravity = new Vector3(0, -9.81f, 0);
        Vector3 force;

        public Vector3 velocity { get; set; }
        public bool isKinematic { get; set; }

        public void AddForce(Vector3 force) => this.force += force;

        internal void Simulate(float dt)
        {
            if (!isKinematic)
            {
                velocity += (force + gravity) * dt;
                transform.position += velocity * dt;
                foreach (BoxCollider own in Solid(GetComponentsInChildren<BoxCollider>()))
                {
                    foreach (GameObject go in Engine.objects.ToArray())
                    {
                        foreach (BoxCollider other in go.activeInHierarchy && go.GetComponentInParent<Rigidbody>() != this ? Solid(go.components.OfType<BoxCollider>()) : new BoxCollider[0])
                        {
                            PushOut(own, other);
                        }
                    }
                }
            }
            force = Vector3.zero;
        }

        static IEnumerable<BoxCollider> Solid(IEnumerable<BoxCollider> boxes) => boxes.Where(b => b.enabled && !b.isTrigger);

        void PushOut(BoxCollider own, BoxCollider other)
        {
            Bounds(own, out Vector3 aMin, out Vector3 aMax);
            Bounds(other, out Vector3 bMin, out Vector3 bMax);
            int axis = -1;
            float depth = float.MaxValue;
            for (int k = 0; k < 3; k++)
            {
                float o = Math.Min(aMax[k], bMax[k]) - Math.Max(aMin[k], bMin[k]);
                if (o <= 0)
                {
                    return;
                }
                if (o < depth)
                {
                    depth = o;
                    axis = k;
                }
            }
            Vector3 push = Vector3.zero, v = velocity;
            push[axis] = aMin[axis] + aMax[axis] < bMin[axis] + bMax[axis] ? -depth : depth;
            v[axis] = 0;
            transform.position += push;
            velocity = v;
        }

        // The world axis-aligned bounds of the box's eight corners.
        static void Bounds(BoxCollider box, out Vector3 min, out Vector3 max)
        {
            min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            max = -min;
            for (int i = 0; i < 8; i++)
            {
                Vector3 p = box.transform.TransformPoint(new Vector3(box.center.x + ((i & 1) - 0.5f) * box.size.x, box.center.y + (((i >> 1) & 1) - 0.5f) * box.size.y, box.center.z + (((i >> 2) & 1) - 0.5f) * box.size.z));
                for (int k = 0; k < 3; k++)
                {
                    min[k] = Math.Min(min[k], p[k]);
                    max[k] = Math.Max(max[k], p[k]);
                }
            }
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
