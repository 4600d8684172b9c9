// Stand-in for the Unity engine (UnityEngine, 2D physics): bodies, colliders, joints and queries, with no simulation.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode2D
    {
        Force,
        Impulse,
    }

    // Keeps what the code sets; forces change the velocity (force / mass, over a fixed step unless an impulse).
    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float angularVelocity;
        public float mass = 1f;
        public float gravityScale = 1f;
        public bool isKinematic;
        public float drag;
        public float angularDrag = 0.05f;
        public bool simulated = true;

        public void AddForce(Vector2 force)
        {
            AddForce(force, ForceMode2D.Force);
        }

        public void AddForce(Vector2 force, ForceMode2D mode)
        {
            float step = mode == ForceMode2D.Impulse ? 1f : Time.fixedDeltaTime;
            // The velocity changes at once, even for kinematic or unsimulated bodies. Unity
            // instead applies the force in its next physics step and ignores it on a kinematic
            // body. For example, a force of (10, 0) in Force mode on a mass of 2, with a fixed
            // step of 0.02, adds (0.1, 0) here.
            velocity += force * (step / mass);
        }

        public void AddTorque(float torque)
        {
            AddTorque(torque, ForceMode2D.Force);
        }

        public void AddTorque(float torque, ForceMode2D mode)
        {
            float step = mode == ForceMode2D.Impulse ? 1f : Time.fixedDeltaTime;
            // The torque is divided by the mass here, unlike Unity, which divides it by the body's
            // rotational inertia and keeps angularVelocity in degrees per second.
            angularVelocity += torque * (step / mass);
        }
    }

    public class PhysicsMaterial2D : Object
    {
        public float friction = 0.4f;
        public float bounciness;
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public PhysicsMaterial2D sharedMaterial;
        public Vector2 offset;

        public Rigidbody2D attachedRigidbody
        {
            get { return GetComponentInParent<Rigidbody2D>(); }
        }

        // The shape's centre in the world.
        internal Vector2 Center
        {
            get { return transform.TransformPoint(offset); }
        }

        // Ray from o along the unit direction d: distance and normal of the entry, if any within max.
        internal virtual bool Cast(Vector2 o, Vector2 d, float max, out float distance, out Vector2 normal)
        {
            distance = 0f;
            normal = Vector2.zero;
            return false;
        }

        internal virtual bool OverlapsBox(Vector2 min, Vector2 max)
        {
            return false;
        }
    }

    public class CircleCollider2D : Collider2D
    {
        private static float Clamp(float v, float lo, float hi) { return v < lo ? lo : (v > hi ? hi : v); }

        public float radius = 0.5f;

        internal float WorldRadius
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return radius * System.Math.Max(System.Math.Abs(s.x), System.Math.Abs(s.y));
            }
        }

        internal override bool Cast(Vector2 o, Vector2 d, float max, out float distance, out Vector2 normal)
        {
            distance = 0f;
            normal = Vector2.zero;
            Vector2 c = Center;
            float r = WorldRadius;
            Vector2 m = o - c;
            if (m.sqrMagnitude <= r * r) { normal = -d; return true; } // starts inside
            float b = m.x * d.x + m.y * d.y;
            float q = m.sqrMagnitude - r * r;
            float disc = b * b - q;
            if (b > 0f || disc < 0f) return false;
            distance = -b - (float)System.Math.Sqrt(disc);
            if (distance > max) return false;
            normal = (o + d * distance - c).normalized;
            return true;
        }

        internal override bool OverlapsBox(Vector2 min, Vector2 max)
        {
            Vector2 c = Center;
            Vector2 closest = new Vector2(Clamp(c.x, min.x, max.x), Clamp(c.y, min.y, max.y));
            float r = WorldRadius;
            return (closest - c).sqrMagnitude <= r * r;
        }
    }

    // Axis-aligned after the object's world position and scale.
    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1f, 1f);

        /// <summary>
        /// The box ignores the Transform's rotation, unlike Unity, where a BoxCollider2D turns with
        /// its object.
        /// </summary>
        internal void WorldBox(out Vector2 min, out Vector2 max)
        {
            Vector3 s = transform.lossyScale;
            Vector2 half = new Vector2(System.Math.Abs(size.x * s.x), System.Math.Abs(size.y * s.y)) / 2f;
            Vector2 c = Center;
            min = c - half;
            max = c + half;
        }

        internal override bool Cast(Vector2 o, Vector2 d, float max, out float distance, out Vector2 normal)
        {
            distance = 0f;
            normal = Vector2.zero;
            Vector2 bmin, bmax;
            WorldBox(out bmin, out bmax);
            if (o.x >= bmin.x && o.x <= bmax.x && o.y >= bmin.y && o.y <= bmax.y) { normal = -d; return true; } // starts inside
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            Vector2 enter = Vector2.zero;
            for (int axis = 0; axis < 2; axis++)
            {
                float oa = axis == 0 ? o.x : o.y, da = axis == 0 ? d.x : d.y;
                float lo = axis == 0 ? bmin.x : bmin.y, hi = axis == 0 ? bmax.x : bmax.y;
                if (da == 0f)
                {
                    if (oa < lo || oa > hi) return false;
                    continue;
                }
                float t1 = (lo - oa) / da, t2 = (hi - oa) / da;
                float sign = -1f;
                if (t1 > t2) { float t = t1; t1 = t2; t2 = t; sign = 1f; }
                if (t1 > tmin) { tmin = t1; enter = axis == 0 ? new Vector2(sign, 0f) : new Vector2(0f, sign); }
                if (t2 < tmax) tmax = t2;
            }
            if (tmin > tmax || tmin < 0f || tmin > max) return false;
            distance = tmin;
            normal = enter;
            return true;
        }

        internal override bool OverlapsBox(Vector2 min, Vector2 max)
        {
            Vector2 bmin, bmax;
            WorldBox(out bmin, out bmax);
            return bmin.x <= max.x && bmax.x >= min.x && bmin.y <= max.y && bmax.y >= min.y;
        }
    }

    public class Joint2D : Behaviour
    {
        public Rigidbody2D connectedBody;
        public float breakForce = float.PositiveInfinity;
    }

    public class AnchoredJoint2D : Joint2D
    {
        public Vector2 anchor;
        public Vector2 connectedAnchor;
        public bool autoConfigureConnectedAnchor = true;
    }

    public class FixedJoint2D : AnchoredJoint2D
    {
        public float dampingRatio;
        public float frequency;
    }

    public struct ContactPoint2D
    {
        public Vector2 point;
        public Vector2 normal;
        public Collider2D collider;
        public Collider2D otherCollider;
    }

    // What a behaviour is told about a collision: the other collider, its body and object, and the contact.
    public class Collision2D
    {
        public Collider2D collider;
        public Collider2D otherCollider;
        public Vector2 relativeVelocity;
        public ContactPoint2D[] contacts;

        public Collision2D(Collider2D collider, Collider2D otherCollider, Vector2 relativeVelocity, Vector2 point, Vector2 normal)
        {
            this.collider = collider;
            this.otherCollider = otherCollider;
            this.relativeVelocity = relativeVelocity;
            ContactPoint2D contact = new ContactPoint2D();
            contact.point = point;
            contact.normal = normal;
            contact.collider = collider;
            contact.otherCollider = otherCollider;
            contacts = new[] { contact };
        }

        public Rigidbody2D rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
        public GameObject gameObject { get { return collider != null ? collider.gameObject : null; } }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public Vector2 point;
        public Vector2 normal;
        public float distance;

        public Transform transform { get { return collider != null ? collider.transform : null; } }
        public Rigidbody2D rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }

        public static implicit operator bool(RaycastHit2D hit)
        {
            return hit.collider != null;
        }
    }

    // Queries answer from the enabled circle and box colliders of the active scene objects.
    public static class Physics2D
    {
        public const int DefaultRaycastLayers = ~(1 << 2); // all but "Ignore Raycast"

        public static Vector2 gravity = new Vector2(0f, -9.81f);

        internal static Vector2 CenterOf(Collider2D c)
        {
            return c.Center;
        }

        private static List<Collider2D> Colliders(int layerMask)
        {
            List<Collider2D> list = new List<Collider2D>();
            foreach (GameObject go in Core.objects)
            {
                if (go.destroyed || !go.activeInHierarchy || go.IsAsset || (layerMask & (1 << go.layer)) == 0) continue;
                foreach (Component c in go.components)
                {
                    Collider2D col = c as Collider2D;
                    // Colliders are kept even when their Rigidbody2D has simulated set to false,
                    // unlike Unity, whose queries leave such colliders out.
                    if (col != null && !col.destroyed && col.enabled) list.Add(col);
                }
            }
            return list;
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction)
        {
            return Raycast(origin, direction, float.PositiveInfinity, DefaultRaycastLayers);
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance)
        {
            return Raycast(origin, direction, distance, DefaultRaycastLayers);
        }

        // The nearest hit, or an empty hit (no collider).
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            RaycastHit2D best = new RaycastHit2D();
            Vector2 d = direction.normalized;
            if (d == Vector2.zero) return best;
            float bestDistance = float.PositiveInfinity;
            foreach (Collider2D col in Colliders(layerMask))
            {
                float dist;
                Vector2 normal;
                if (!col.Cast(origin, d, distance, out dist, out normal) || dist >= bestDistance) continue;
                bestDistance = dist;
                best.collider = col;
                best.distance = dist;
                best.point = origin + d * dist;
                best.normal = normal;
            }
            return best;
        }

        public static Collider2D[] OverlapAreaAll(Vector2 pointA, Vector2 pointB)
        {
            return OverlapAreaAll(pointA, pointB, DefaultRaycastLayers);
        }

        // The colliders whose shape overlaps the rectangle of corners pointA and pointB.
        public static Collider2D[] OverlapAreaAll(Vector2 pointA, Vector2 pointB, int layerMask)
        {
            Vector2 min = new Vector2(System.Math.Min(pointA.x, pointB.x), System.Math.Min(pointA.y, pointB.y));
            Vector2 max = new Vector2(System.Math.Max(pointA.x, pointB.x), System.Math.Max(pointA.y, pointB.y));
            List<Collider2D> list = new List<Collider2D>();
            foreach (Collider2D col in Colliders(layerMask))
                if (col.OverlapsBox(min, max)) list.Add(col);
            return list.ToArray();
        }
    }
}
