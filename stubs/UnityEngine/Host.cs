// A plain stand-in for the Unity engine, written for this project: the frame loop that the editor's Play runs,
// with time, keys, a seeded random generator and coroutines. The example and the tests drive it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Host
    {
        // How far an enabled Animator's walk clip carries its object in a second at speed 1.
        public const float WalkSpeed = 3;
        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<(MonoBehaviour owner, IEnumerator routine, double wake)> waiting = new List<(MonoBehaviour, IEnumerator, double)>();
        static HashSet<(SphereCollider, SphereCollider)> touching = new HashSet<(SphereCollider, SphereCollider)>();
        static double clock;

        // Empties the scene and starts the clock and the random generator anew.
        public static void Clear()
        {
            objects.Clear();
            waiting.Clear();
            touching.Clear();
            clock = 0;
            Random.Seed();
        }

        // One frame of dt, with the given keys pressed.
        public static void Frame(float dt, params string[] keys)
        {
            Time.deltaTime = dt;
            Input.pressed = keys;
            Call("Start");
            // FixedUpdate runs exactly once per frame here, with the frame's own dt, whereas Unity
            // runs it on its own fixed step, zero or more times a frame.
            Call("FixedUpdate");
            Step(dt);
            Call("Update");
            clock += dt;
            foreach (var c in waiting.ToArray())
            {
                if (c.wake > clock + 1e-6) continue;
                waiting.Remove(c);
                Resume(c.owner, c.routine);
            }
        }

        internal static void Resume(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.gameObject.destroyed && Logged(routine.MoveNext))
                waiting.Add((owner, routine, clock + (routine.Current is YieldInstruction wait ? wait.seconds : 0)));
        }

        // As the editor does, a script's exception is logged and the scene plays on.
        static bool Logged(Func<bool> step)
        {
            try { return step(); }
            catch (Exception e) { Console.Error.WriteLine(e); return false; }
        }

        internal static IEnumerable<SphereCollider> Spheres() => objects.SelectMany(g => g.components).OfType<SphereCollider>().Where(c => c.enabled);

        static void Call(string method)
        {
            foreach (var b in objects.SelectMany(g => g.components).OfType<MonoBehaviour>().ToList())
            {
                if (!b.enabled || !b || (method == "Start" && b.started)) continue;
                b.started |= method == "Start";
                Send(b, method);
            }
        }

        static void Send(MonoBehaviour b, string method, params object[] args) => Logged(() =>
            b.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(b, BindingFlags.DoNotWrapExceptions, null, args, null) is var _);

        // Joints drive, animators walk, then the spheres that start to overlap get their messages.
        static void Step(float dt)
        {
            var components = objects.SelectMany(g => g.components).ToList();
            foreach (var joint in components.OfType<ConfigurableJoint>()) joint.Drive();
            foreach (var anim in components.OfType<Animator>().Where(a => a.enabled))
                anim.transform.position += anim.transform.forward * (WalkSpeed * anim.speed * dt);
            var spheres = Spheres().ToList();
            var now = new HashSet<(SphereCollider, SphereCollider)>();
            for (int i = 0; i < spheres.Count; i++)
                for (int j = i + 1; j < spheres.Count; j++)
                    if (spheres[i].gameObject != spheres[j].gameObject && Vector3.Distance(spheres[i].transform.position, spheres[j].transform.position) < spheres[i].radius + spheres[j].radius)
                        now.Add((spheres[i], spheres[j]));
            var started = now.Except(touching).ToList();
            touching = now;
            foreach (var (a, b) in started)
            {
                Contact(a, b);
                Contact(b, a);
            }
        }

        static void Contact(Collider self, Collider other)
        {
            foreach (var b in self.gameObject.components.OfType<MonoBehaviour>().ToList())
            {
                // Overlap alone sends these messages here, with no Rigidbody needed, whereas Unity
                // sends collision and trigger messages only when a Rigidbody takes part.
                if (self.isTrigger || other.isTrigger) Send(b, "OnTriggerEnter", other);
                else Send(b, "OnCollisionEnter", new Collision { gameObject = other.gameObject });
            }
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
    }

    public static class Input
    {
        internal static string[] pressed = new string[0];
        public static bool GetKeyDown(string name) => Array.IndexOf(pressed, name) >= 0;
    }

    public static class Random
    {
        /// <summary>
        /// The generator is seeded with 1, and again by Clear, so every run draws the same numbers;
        /// Unity does not start from a fixed seed.
        /// </summary>
        static System.Random generator = new System.Random(1);
        internal static void Seed() => generator = new System.Random(1);
        public static int Range(int minInclusive, int maxExclusive) => generator.Next(minInclusive, maxExclusive);
        /// <summary>
        /// NextDouble stays below 1, so unlike Unity this never returns maxInclusive itself.
        /// </summary>
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)generator.NextDouble() * (maxInclusive - minInclusive);
    }

    public static class Debug
    {
        /// <summary>
        /// Draws nothing, unlike Unity, which shows the ray in the Scene view.
        /// </summary>
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
    }

    public class YieldInstruction
    {
        internal float seconds;
    }

    public class WaitForSeconds : YieldInstruction
    {
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public class WaitForSecondsRealtime : YieldInstruction
    {
        /// <summary>
        /// Counts on the same simulated clock as WaitForSeconds, whereas Unity's version waits on
        /// real, unscaled time.
        /// </summary>
        public WaitForSecondsRealtime(float time) => seconds = time;
    }
}
