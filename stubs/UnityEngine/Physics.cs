// Stands in for the engine (UnityEngine): colliders and rigidbodies hold their values; Physics casts
// rays against the box and mesh colliders of active objects (nothing is simulated).
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Physics.Raycast carries a ray into the local space of each enabled collider on an active
    /// object. Box colliders test it with the slab test and mesh colliders with a per-triangle
    /// test. The nearest hit within range is turned back into world space.
    /// </summary>
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        // The distance along the ray (in the collider's own space) to its surface, and the normal there.
        internal virtual bool LocalRaycast(Vector3 origin, Vector3 direction, out float t, out Vector3 normal)
        {
            t = 0f;
            normal = Vector3.zero;
            return false;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal override bool LocalRaycast(Vector3 origin, Vector3 direction, out float t, out Vector3 normal)
        {
            Slabs(center - size * 0.5f, center + size * 0.5f, origin, direction, out t, out float far, out normal);
            return t <= far && t >= 0f;
        }

        // The slab test: the ray is inside the box from where it has crossed into all three slabs
        // (near, through the face with that normal) to where it leaves the first (far).
        internal static void Slabs(Vector3 min, Vector3 max, Vector3 origin, Vector3 direction, out float near, out float far, out Vector3 normal)
        {
            near = float.NegativeInfinity;
            far = float.PositiveInfinity;
            normal = Vector3.zero;
            for (int axis = 0; axis < 3; axis++)
            {
                float o = origin[axis], d = direction[axis];
                if (d == 0f)
                {
                    if (o < min[axis] || o > max[axis]) far = float.NegativeInfinity;
                    continue;
                }
                float t1 = (min[axis] - o) / d, t2 = (max[axis] - o) / d;
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > near)
                {
                    near = t1;
                    normal = Vector3.zero;
                    normal[axis] = d > 0f ? -1f : 1f;
                }
                far = Mathf.Min(far, t2);
            }
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }

        // The nearest triangle the ray crosses (Moller-Trumbore), from either side.
        internal override bool LocalRaycast(Vector3 origin, Vector3 direction, out float t, out Vector3 normal)
        {
            t = float.PositiveInfinity;
            normal = Vector3.zero;
            if (sharedMesh == null) return false;
            Bounds b = sharedMesh.bounds;
            BoxCollider.Slabs(b.min, b.max, origin, direction, out float near, out float far, out _);
            if (far < Mathf.Max(near, 0f)) return false;
            Vector3[] v = sharedMesh.vertices;
            int[] tri = sharedMesh.triangles;
            for (int i = 0; i + 2 < tri.Length; i += 3)
            {
                Vector3 a = v[tri[i]], e1 = v[tri[i + 1]] - a, e2 = v[tri[i + 2]] - a;
                Vector3 p = Vector3.Cross(direction, e2);
                float det = Vector3.Dot(e1, p);
                if (Mathf.Abs(det) < 1e-8f) continue;
                Vector3 s = origin - a;
                float u = Vector3.Dot(s, p) / det;
                if (u < 0f || u > 1f) continue;
                Vector3 q = Vector3.Cross(s, e1);
                float w = Vector3.Dot(direction, q) / det;
                if (w < 0f || u + w > 1f) continue;
                float hit = Vector3.Dot(e2, q) / det;
                if (hit < 0f || hit >= t) continue;
                t = hit;
                normal = Vector3.Cross(e1, e2).normalized;
                // Back faces are hit too, with the normal turned to face the ray. Unity's raycasts
                // skip a mesh collider's back faces unless Physics.queriesHitBackfaces is set.
                if (Vector3.Dot(normal, direction) > 0f) normal = -normal;
            }
            return t < float.PositiveInfinity;
        }
    }

    /// <summary>
    /// This stub holds no mass, velocity or forces and is never moved, while the engine's Rigidbody
    /// has those members.
    /// </summary>
    public class Rigidbody : Component
    {
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;

        public static bool Raycast(Ray ray, out RaycastHit hitInfo) => Raycast(ray.origin, ray.direction, out hitInfo);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);

        // The nearest hit among the enabled colliders of active objects on the mask's layers.
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default;
            direction = direction.normalized;
            float best = maxDistance;
            foreach (GameObject g in EngineLoop.AllGameObjects())
            {
                if ((layerMask & (1 << g.layer)) == 0 || !g.activeInHierarchy) continue;
                foreach (Collider c in g.components.OfType<Collider>())
                {
                    if (!c.enabled) continue;
                    // Into the collider's space (its scale included) and back.
                    Transform t = g.transform;
                    Vector3 localOrigin = t.InverseTransformPoint(origin);
                    Vector3 localDirection = t.InverseTransformPoint(origin + direction) - localOrigin;
                    if (!c.LocalRaycast(localOrigin, localDirection, out float along, out Vector3 normal)) continue;
                    Vector3 point = t.TransformPoint(localOrigin + localDirection * along);
                    float distance = Vector3.Distance(origin, point);
                    if (distance > best) continue;
                    best = distance;
                    hitInfo = new RaycastHit { point = point, normal = t.TransformDirection(normal).normalized, distance = distance, collider = c };
                }
            }
            return hitInfo.collider != null;
        }
    }
}
