// Stand-in for the Unity engine: 2D circle and edge colliders and the circle cast over them.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct RaycastHit2D
    {
        public Collider2D collider;
        public float distance;
        public Vector2 point;
    }

    public abstract class Collider2D : Behaviour
    {
        /// <summary>
        /// offset has no setter in this stub, so it always stays zero, unlike Unity, where it can
        /// be set to move the shape.
        /// </summary>
        public Vector2 offset { get; }

        internal float WorldScale
        {
            get { return Mathf.Max(Mathf.Abs(transform.lossyScale.x), Mathf.Abs(transform.lossyScale.y)); }
        }

        // First contact of a circle of radius r swept from origin along the unit direction. Shapes the
        // circle overlaps at its start are left out.
        internal abstract bool Cast(Vector2 origin, float r, Vector2 direction, out float distance, out Vector2 point);

        internal static bool CastCircle(Vector2 origin, Vector2 direction, Vector2 center, float r, out float distance)
        {
            distance = 0f;
            Vector2 m = origin - center;
            float b = Vector2.Dot(m, direction);
            float c = Vector2.Dot(m, m) - r * r;
            if (c < 0f || b >= 0f || b * b - c < 0f)
                return false;
            distance = -b - Mathf.Sqrt(b * b - c);
            return true;
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;

        internal override bool Cast(Vector2 origin, float r, Vector2 direction, out float distance, out Vector2 point)
        {
            Vector2 center = transform.TransformPoint(offset);
            float worldRadius = radius * WorldScale;
            point = Vector2.zero;
            if (!CastCircle(origin, direction, center, r + worldRadius, out distance))
                return false;
            point = center + (origin + direction * distance - center).normalized * worldRadius;
            return true;
        }
    }

    public class EdgeCollider2D : Collider2D
    {
        Vector2[] _points = { new Vector2(-0.5f, 0f), new Vector2(0.5f, 0f) };

        public float edgeRadius { get; set; }
        public Vector2[] points { set { _points = (Vector2[])value.Clone(); } }

        internal override bool Cast(Vector2 origin, float r, Vector2 direction, out float distance, out Vector2 point)
        {
            float s = r + edgeRadius, best = float.PositiveInfinity;
            Vector2 bestPoint = Vector2.zero;
            var m = transform.localToWorldMatrix;
            Vector2 a = _points.Length > 0 ? (Vector2)m.MultiplyPoint(_points[0] + offset) : Vector2.zero;
            for (int i = 1; i < _points.Length; i++)
            {
                Vector2 b = m.MultiplyPoint(_points[i] + offset);
                Vector2 ab = b - a;
                float len2 = ab.sqrMagnitude;
                // A segment the circle already overlaps is left out.
                if ((origin - Closest(a, ab, len2, origin)).magnitude >= s)
                {
                    float t, before = best;
                    if (CastCircle(origin, direction, a, s, out t) && t < best)
                        best = t;
                    if (CastCircle(origin, direction, b, s, out t) && t < best)
                        best = t;
                    if (len2 > 0f)
                    {
                        Vector2 n = new Vector2(-ab.y, ab.x) / Mathf.Sqrt(len2);
                        float h = Vector2.Dot(origin - a, n), dn = Vector2.Dot(direction, n);
                        t = h * dn < 0f ? (Mathf.Abs(h) - s) / Mathf.Abs(dn) : -1f;
                        float u = Vector2.Dot(origin + direction * t - a, ab) / len2;
                        if (t >= 0f && t < best && u >= 0f && u <= 1f)
                            best = t;
                    }
                    if (best < before)
                        bestPoint = Closest(a, ab, len2, origin + direction * best);
                }
                a = b;
            }
            distance = best;
            point = bestPoint;
            return best < float.PositiveInfinity;
        }

        static Vector2 Closest(Vector2 a, Vector2 ab, float len2, Vector2 p)
        {
            if (len2 <= 0f)
                return a;
            return a + ab * Mathf.Clamp01(Vector2.Dot(p - a, ab) / len2);
        }
    }

    public static class Physics2D
    {
        /// <summary>
        /// Colliders that the circle already overlaps at origin are left out of the results, unlike
        /// Unity, which reports them at distance zero.
        /// </summary>
        public static RaycastHit2D[] CircleCastAll(Vector2 origin, float radius, Vector2 direction)
        {
            var hits = new List<RaycastHit2D>();
            if (direction.sqrMagnitude == 0f)
                return hits.ToArray();
            direction = direction.normalized;
            foreach (var collider in Object.FindObjectsOfType<Collider2D>())
            {
                float distance;
                Vector2 point;
                if (collider.enabled && collider.Cast(origin, radius, direction, out distance, out point))
                    hits.Add(new RaycastHit2D { collider = collider, distance = distance, point = point });
            }
            hits.Sort((x, y) => x.distance.CompareTo(y.distance));
            return hits.ToArray();
        }
    }
}
