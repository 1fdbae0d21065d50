// A plain stand-in for the Unity engine, written for this project: bodies and joints are data, spheres the one collider shape.
using System;

namespace UnityEngine
{
    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8,
        FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64
    }

    public enum RigidbodyInterpolation { None, Interpolate }

    /// <summary>
    /// The host's step never reads these fields: bodies don't fall or move and joints never break,
    /// unlike Unity's physics.
    /// </summary>
    public class Rigidbody : Component
    {
        public float mass = 1;
        public RigidbodyConstraints constraints;
        public bool useGravity = true;
        public RigidbodyInterpolation interpolation;
    }

    public struct SoftJointLimit
    {
        public float limit;
    }

    public class Joint : Component
    {
        public Rigidbody connectedBody;
        public float breakForce = Mathf.Infinity;
        public Vector3 axis = new Vector3(1, 0, 0);
    }

    public class FixedJoint : Joint
    {
    }

    public class CharacterJoint : Joint
    {
        public Vector3 swingAxis = Vector3.up;
        public SoftJointLimit lowTwistLimit, highTwistLimit, swing1Limit, swing2Limit;
    }

    // A stiff drive: each physics step its object turns to the local rotation it had when the joint was added, turned by Inverse(targetRotation).
    public class ConfigurableJoint : Joint
    {
        public Quaternion targetRotation = Quaternion.identity;
        Quaternion startRotation;
        internal override void Added() => startRotation = transform.localRotation;
        internal void Drive() => transform.localRotation = startRotation * Quaternion.Inverse(targetRotation);
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
    }

    public class Collision
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;
    }

    public struct RaycastHit
    {
        public Collider collider;
        public Vector3 point;
    }

    public static class Physics
    {
        // The nearest enabled sphere along the ray, leaving out spheres that hold the origin.
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            var unit = direction.normalized;
            foreach (var sphere in Host.Spheres())
            {
                var toCenter = sphere.transform.position - origin;
                float along = Vector3.Dot(toCenter, unit), r = sphere.radius, aside = Vector3.Dot(toCenter, toCenter) - along * along;
                if (toCenter.magnitude <= r || along <= 0 || aside > r * r) continue;
                float distance = along - MathF.Sqrt(r * r - aside);
                if (distance <= maxDistance)
                {
                    maxDistance = distance;
                    hitInfo = new RaycastHit { collider = sphere, point = origin + unit * distance };
                }
            }
            return hitInfo.collider != null;
        }
    }
}
