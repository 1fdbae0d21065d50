// A plain stand-in for the Unity engine, written for this project: objects, components, transforms and behaviours.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        // False for null and for a destroyed object.
        public static implicit operator bool(Object obj) => obj is { destroyed: false };

        public static void Destroy(Object obj)
        {
            if (!obj) return;
            // Destruction happens at once, where Unity waits until the end of the frame. The
            // object leaves the scene and every lookup immediately.
            obj.destroyed = true;
            if (obj is Component component) component.gameObject.components.Remove(component);
            if (obj is GameObject gameObject)
            {
                Host.objects.Remove(gameObject);
                gameObject.components.ForEach(c => c.destroyed = true);
                foreach (var child in gameObject.transform.children.ToArray()) Destroy(child.gameObject);
            }
        }

        public static Object[] FindObjectsOfType(Type type)
        {
            // Only components are searched, so asking for GameObject finds nothing here, unlike
            // Unity.
            var found = Host.objects.SelectMany(g => g.components).Where(type.IsInstanceOfType).ToArray();
            var array = Array.CreateInstance(type, found.Length);
            found.CopyTo(array, 0);
            return (Object[])array;
        }
    }

    public class GameObject : Object
    {
        /// <summary>
        /// Any string is accepted, whereas Unity throws for a tag that is not defined in the
        /// project.
        /// </summary>
        public string tag = "Untagged";
        public readonly Transform transform;
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Host.objects.Add(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            // Added has no Unity counterpart. This stub never sends Awake or OnEnable, unlike
            // Unity, which sends them when a component is added.
            component.Added();
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        internal virtual void Added() { }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        // The object itself first, then its children depth first.
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => transform.Tree().SelectMany(t => t.gameObject.components.OfType<T>()).ToArray();
    }

    public class Transform : Component
    {
        Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;

        public Transform parent
        {
            get => parentTransform;
            set
            {
                // Setting parent keeps localPosition, so the world position jumps to the new
                // parent's frame; Unity's parent setter keeps the world position instead.
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        public Transform root => parent == null ? this : parent.root;
        public Transform GetChild(int index) => children[index];
        internal IEnumerable<Transform> Tree() => children.SelectMany(c => c.Tree()).Prepend(this);

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + parent.rotation * localPosition;
            set => localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public Vector3 forward => rotation * Vector3.forward;
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;
        public void StartCoroutine(IEnumerator routine) => Host.Resume(this, routine);
        public static void print(object message) => Console.WriteLine(message);
    }

    public class Animator : Behaviour
    {
        public float speed = 1;
    }

    public class Camera : Behaviour
    {
        public static Camera main => Host.objects.Where(g => g.tag == "MainCamera").Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c && c.enabled);
    }

    public class Material : Object
    {
    }
}
