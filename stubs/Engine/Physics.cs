// Stand-in for Unity's physics: plain box colliders, rigid bodies, wheels, rays and triggers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Unity's ForceMode also has Acceleration and VelocityChange, which this stub lacks.
    /// </summary>
    public enum ForceMode { Force, Impulse }

    public struct LayerMask
    {
        public int value;
        /// <summary>
        /// Layer names come from a fixed table here, whereas Unity reads them from the project's
        /// tag and layer settings.
        /// </summary>
        static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "ground" };
        public static string LayerToName(int layer) => layer >= 0 && layer < names.Length ? names[layer] : "";
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
        public Collider collider;
    }

    public struct WheelHit { }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        internal Rigidbody attachedRigidbody => gameObject.GetComponentInParent<Rigidbody>();
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        // The box turned with its object, bounded by world axes.
        internal (Vector3 min, Vector3 max) Bounds()
        {
            Quaternion r = transform.rotation;
            Vector3 h = size / 2, a = r * Vector3.right, b = r * Vector3.up, c = r * Vector3.forward;
            var e = new Vector3(
                Math.Abs(a.x) * h.x + Math.Abs(b.x) * h.y + Math.Abs(c.x) * h.z,
                Math.Abs(a.y) * h.x + Math.Abs(b.y) * h.y + Math.Abs(c.y) * h.z,
                Math.Abs(a.z) * h.x + Math.Abs(b.z) * h.y + Math.Abs(c.z) * h.z);
            Vector3 middle = transform.TransformPoint(center);
            return (middle - e, middle + e);
        }
    }

    public class WheelCollider : Collider
    {
        public float radius = 0.35f;
        public float suspensionDistance = 0.3f;
        public float motorTorque { get; set; }
        public float brakeTorque { get; set; }
        public float steerAngle { get; set; }

        internal Vector3 heading => transform.rotation * Quaternion.AngleAxis(steerAngle, Vector3.up) * Vector3.forward;

        // A wheel touches ground when a short ray down from it meets a solid collider.
        public bool GetGroundHit(out WheelHit hit)
        {
            // The hit is always left empty here, while Unity fills in point, normal, force and
            // slip values.
            hit = new WheelHit();
            return enabled && Physics.Cast(transform.position, Vector3.down, 0, radius + suspensionDistance, ~0, false).HasValue;
        }

        public void GetWorldPose(out Vector3 pos, out Quaternion quat)
        {
            pos = transform.position;
            quat = transform.rotation * Quaternion.AngleAxis(steerAngle, Vector3.up);
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        internal Vector3 angularVelocity;
        public float mass = 1;
        public float angularDrag = 0.05f;
        public bool useGravity = true;
        public bool isKinematic;
        public bool freezeRotation;

        /// <summary>
        /// Velocity changes at once, divided by mass, whereas Unity accumulates forces and applies
        /// them at the next physics step.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) =>
            velocity += force * (mode == ForceMode.Impulse ? 1 : Time.fixedDeltaTime) / mass;

        /// <summary>
        /// Torque is divided by mass here rather than by the inertia tensor that Unity uses.
        /// </summary>
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) =>
            angularVelocity += torque * (mode == ForceMode.Impulse ? 1 : Time.fixedDeltaTime) / mass;

        // The push fades to nothing at the edge of the radius.
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius)
        {
            Vector3 away = transform.position - explosionPosition;
            if (away.magnitude > explosionRadius) return;
            Vector3 direction = away.magnitude > 0 ? away.normalized : Vector3.up;
            AddForce(direction * explosionForce * (1 - away.magnitude / explosionRadius));
        }

        internal void Step(float dt)
        {
            // Gravity is a fixed 9.81 downward here, whereas Unity uses the settable
            // Physics.gravity.
            if (useGravity) velocity += Vector3.down * 9.81f * dt;
            var wheels = GetComponentsInChildren<WheelCollider>().Where(w => w.GetGroundHit(out _)).ToList();
            float turn = 0;
            foreach (var w in wheels)
            {
                Vector3 heading = w.heading;
                velocity += heading * (w.motorTorque / w.radius / mass * dt);
                float along = Vector3.Dot(velocity, heading);
                float brake = Math.Min(Math.Abs(along), w.brakeTorque / w.radius / mass * dt);
                velocity -= heading * (Math.Sign(along) * brake);
                // Turning follows the steered wheel's side of the body (a bicycle model).
                float axle = transform.InverseTransformPoint(w.transform.position).z * 2;
                if (Math.Abs(axle) > 0.5f) turn += Vector3.Dot(velocity, transform.forward) * MathF.Tan(w.steerAngle * Mathf.Deg2Rad) / axle;
            }
            if (wheels.Count > 0)
            {
                // Grip: a rolling car follows its heading, turned by the steered wheels.
                velocity -= transform.right * (Vector3.Dot(velocity, transform.right) * 0.5f);
                transform.rotation = Quaternion.AngleAxis(turn / wheels.Count * 2 * dt * Mathf.Rad2Deg, Vector3.up) * transform.rotation;
            }
            if (freezeRotation) angularVelocity = Vector3.zero;
            angularVelocity *= 1 / (1 + angularDrag * dt);
            if (angularVelocity.magnitude > 0)
                transform.rotation = Quaternion.AngleAxis(angularVelocity.magnitude * dt * Mathf.Rad2Deg, angularVelocity) * transform.rotation;
            transform.position += velocity * dt;
            Rest();
        }

        // Rests the body on a solid collider beneath it, level there.
        void Rest()
        {
            // Solid bodies are never pushed apart from each other or from walls. The only contact
            // handled is lifting a body onto a static box beneath its middle, unlike Unity, which
            // resolves all solid collisions.
            var own = GetComponent<BoxCollider>();
            if (own == null || !own.enabled || own.isTrigger) return;
            var (min, max) = own.Bounds();
            float middle = (min.y + max.y) / 2;
            foreach (var ground in Physics.Boxes().Where(b => !b.isTrigger && b.attachedRigidbody == null))
            {
                var (gMin, gMax) = ground.Bounds();
                if (min.x > gMax.x || max.x < gMin.x || min.z > gMax.z || max.z < gMin.z || min.y >= gMax.y || middle < gMax.y) continue;
                transform.position += Vector3.up * (gMax.y - min.y);
                if (velocity.y < 0) velocity = new Vector3(velocity.x, 0, velocity.z);
                transform.rotation = Quaternion.Euler(0, transform.eulerAngles.y, 0);
                angularVelocity = new Vector3(0, angularVelocity.y, 0);
                (min, max) = own.Bounds();
            }
        }
    }

    public static class Physics
    {
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        internal static void Reset() => touching = new HashSet<(Collider, Collider)>();

        internal static List<BoxCollider> Boxes() =>
            Host.objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<BoxCollider>()).Where(c => c.enabled && !c.destroyed).ToList();

        internal static void Step(float dt)
        {
            foreach (var body in Host.objects.Where(g => g.activeInHierarchy).Select(g => g.GetComponent<Rigidbody>()).Where(b => b != null && !b.isKinematic).ToList())
                body.Step(dt);
            var boxes = Boxes();
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < boxes.Count; i++)
                for (int j = i + 1; j < boxes.Count; j++)
                {
                    BoxCollider a = boxes[i], b = boxes[j];
                    Rigidbody ra = a.attachedRigidbody, rb = b.attachedRigidbody;
                    if (!(a.isTrigger || b.isTrigger) || (ra == null && rb == null) || ra == rb) continue;
                    var (aMin, aMax) = a.Bounds();
                    var (bMin, bMax) = b.Bounds();
                    if (aMin.x > bMax.x || aMax.x < bMin.x || aMin.y > bMax.y || aMax.y < bMin.y || aMin.z > bMax.z || aMax.z < bMin.z) continue;
                    now.Add((a, b));
                    if (touching.Contains((a, b))) continue;
                    // Only OnTriggerEnter is sent here, while Unity also sends OnTriggerStay and
                    // OnTriggerExit.
                    foreach (var m in a.gameObject.components.OfType<MonoBehaviour>().ToList()) Host.Send(m, "OnTriggerEnter", b);
                    foreach (var m in b.gameObject.components.OfType<MonoBehaviour>().ToList()) Host.Send(m, "OnTriggerEnter", a);
                }
            touching = now;
        }

        // The nearest box along the ray, widened by radius; a box that holds the origin is not hit.
        internal static RaycastHit? Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask, bool triggers)
        {
            Vector3 d = direction.normalized;
            RaycastHit? best = null;
            foreach (var box in Boxes())
            {
                if ((!triggers && box.isTrigger) || ((1 << box.gameObject.layer) & layerMask) == 0) continue;
                var (min, max) = box.Bounds();
                min -= Vector3.one * radius;
                max += Vector3.one * radius;
                if (origin.x >= min.x && origin.x <= max.x && origin.y >= min.y && origin.y <= max.y && origin.z >= min.z && origin.z <= max.z) continue;
                float near = 0, far = maxDistance;
                float[] o = { origin.x, origin.y, origin.z }, v = { d.x, d.y, d.z }, lo = { min.x, min.y, min.z }, hi = { max.x, max.y, max.z };
                for (int k = 0; k < 3 && near <= far; k++)
                {
                    if (Math.Abs(v[k]) < 1e-9f) { if (o[k] < lo[k] || o[k] > hi[k]) near = far + 1; continue; }
                    float t1 = (lo[k] - o[k]) / v[k], t2 = (hi[k] - o[k]) / v[k];
                    near = Math.Max(near, Math.Min(t1, t2));
                    far = Math.Min(far, Math.Max(t1, t2));
                }
                if (near <= far && (best == null || near < best.Value.distance))
                    best = new RaycastHit { point = origin + d * near, distance = near, collider = box };
            }
            return best;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity)
        {
            // All layers are searched here, Ignore Raycast included, whereas Unity's default mask
            // leaves that layer out.
            var hit = Cast(origin, direction, 0, maxDistance, ~0, true);
            hitInfo = hit ?? default;
            return hit.HasValue;
        }

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            var hit = Cast(origin, direction, radius, maxDistance, layerMask, true);
            hitInfo = hit ?? default;
            return hit.HasValue;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius) => Boxes().Where(b =>
        {
            var (min, max) = b.Bounds();
            var nearest = new Vector3(Mathf.Clamp(position.x, min.x, max.x), Mathf.Clamp(position.y, min.y, max.y), Mathf.Clamp(position.z, min.z, max.z));
            return Vector3.Distance(nearest, position) <= radius;
        }).ToArray<Collider>();
    }
}
