// Stand-in for Unity's Physics.Raycast, Collider, BoxCollider and RaycastHit: rays against boxes under the full transform matrix.
using System;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        // Distance along the ray to where it enters the box; false if it misses or starts inside.
        internal bool Hit(Ray ray, out float distance)
        {
            distance = 0;
            if (!transform.World.Invert(out Affine inv)) return false;
            Vector3 o = inv.Point(ray.origin), d = inv.Vector(ray.direction);
            Vector3 half = new Vector3(Math.Abs(size.x), Math.Abs(size.y), Math.Abs(size.z)) * 0.5f;
            double enter = double.NegativeInfinity, exit = double.PositiveInfinity;
            for (int axis = 0; axis < 3; axis++)
            {
                double oa = axis == 0 ? o.x : axis == 1 ? o.y : o.z, da = axis == 0 ? d.x : axis == 1 ? d.y : d.z;
                double lo = (axis == 0 ? center.x - half.x : axis == 1 ? center.y - half.y : center.z - half.z);
                double hi = (axis == 0 ? center.x + half.x : axis == 1 ? center.y + half.y : center.z + half.z);
                if (Math.Abs(da) < 1e-12)
                {
                    if (oa < lo || oa > hi) return false;
                    continue;
                }
                double t1 = (lo - oa) / da, t2 = (hi - oa) / da;
                if (t1 > t2) { double t = t1; t1 = t2; t2 = t; }
                enter = Math.Max(enter, t1);
                exit = Math.Min(exit, t2);
            }
            if (enter > exit || enter < 0) return false;
            distance = (float)enter;
            return true;
        }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
    }

    public static class Physics
    {
        // The nearest enabled BoxCollider on an active scene object within maxDistance.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            bool hit = false;
            foreach (Component c in Engine.components)
            {
                // Only BoxCollider components are tested and any other collider type is skipped,
                // while Unity raycasts against all collider shapes.
                if (!(c is BoxCollider box) || box.destroyed || !box.enabled || !box.gameObject.activeInHierarchy || !box.gameObject.InScene) continue;
                if (box.Hit(ray, out float distance) && distance <= maxDistance && (!hit || distance < hitInfo.distance))
                {
                    hit = true;
                    hitInfo = new RaycastHit { collider = box, point = ray.GetPoint(distance), distance = distance };
                }
            }
            return hit;
        }
    }
}
