// Stand-in for the Unity engine's Rigidbody: a body that each physics step moves by its velocity and spins by its
// angular velocity; forces wait for the next step. The mass is 1. Not a physics engine: bodies are not pushed apart.
using System;

namespace UnityEngine
{
    public enum ForceMode
    {
        Force,
        Acceleration,
        Impulse,
        VelocityChange
    }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionZ = 8,
        FreezeAll = 126
    }

    public class Rigidbody : Component
    {
        // Pending until the next step: accelerations and velocity changes, linear and angular.
        Vector3 acc, dv, angAcc, dw;

        public Rigidbody()
        {
            Physics.bodies.Add(this);
        }

        public Vector3 position
        {
            get => transform.position;
            set => transform.position = value;
        }

        public Quaternion rotation
        {
            get => transform.rotation;
            set => transform.rotation = value;
        }

        public Vector3 velocity { get; set; }
        // Radians a second about the world axes.
        public Vector3 angularVelocity { get; set; }
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public RigidbodyConstraints constraints { get; set; }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) => Add(ref acc, ref dv, force, mode);

        // The inertia is taken as 1 about every axis.
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) => Add(ref angAcc, ref dw, torque, mode);

        void Add(ref Vector3 a, ref Vector3 d, Vector3 f, ForceMode mode)
        {
            if (mode == ForceMode.Force || mode == ForceMode.Acceleration)
            {
                a += f;
            }
            else
            {
                d += f;
            }
        }

        internal void Step(float dt)
        {
            Vector3 a = acc, d = dv, aa = angAcc, dd = dw;
            acc = dv = angAcc = dw = Vector3.zero;
            if (isKinematic)
            {
                return;
            }
            int c = (int)constraints;
            Vector3 v = Hold(velocity + (a + (useGravity ? Physics.gravity : Vector3.zero)) * dt + d, c >> 1);
            Vector3 w = Hold(angularVelocity + aa * dt + dd, c >> 4);
            // Spin is capped at 7 radians a second, the engine's default maxAngularVelocity.
            float spin = w.magnitude;
            if (spin > 7)
            {
                w *= 7 / spin;
                spin = 7;
            }
            velocity = v;
            angularVelocity = w;
            Transform t = transform;
            if (v.sqrMagnitude > 0)
            {
                t.position += v * dt;
            }
            if (spin > 0)
            {
                t.rotation = Quaternion.AngleAxis(spin * dt * (float)(180 / Math.PI), w / spin) * t.rotation;
            }
        }

        // Zeroes the components whose bits (x 1, y 2, z 4) are set.
        static Vector3 Hold(Vector3 u, int bits) =>
            new Vector3((bits & 1) != 0 ? 0 : u.x, (bits & 2) != 0 ? 0 : u.y, (bits & 4) != 0 ? 0 : u.z);
    }
}
