// Stand-in for the Unity engine's Object, Component and Behaviour, and the attributes the scripts carry.
// An Object counts as null once destroyed; Instantiate and Destroy go through the Host's scene.
using System;

namespace UnityEngine
{
    public class Object
    {
        internal string objName = "";
        internal bool destroyed;

        public virtual string name
        {
            get => objName;
            set => objName = value;
        }

        static bool Dead(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static implicit operator bool(Object o) => !Dead(o);

        public static bool operator ==(Object a, Object b)
        {
            bool an = Dead(a), bn = Dead(b);
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Host.Clone(original, position, rotation, null);
        }

        // The object goes at the end of the first frame at least t seconds from now.
        public static void Destroy(Object obj, float t) => Host.QueueDestroy(obj, t);
        public static void Destroy(Object obj) => Host.QueueDestroy(obj, 0);
        public static Object FindObjectOfType(Type type) => Host.FindAll(type, true).Find(_ => true);
        public static Object[] FindObjectsOfType(Type type) => Host.FindAll(type, false).ToArray();
    }

    public class Component : Object
    {
        internal GameObject go;

        public GameObject gameObject => go;
        public Transform transform => go.transform;

        /// <summary>
        /// Only the getter is overridden, so setting a component's name writes objName and leaves
        /// the GameObject's name unchanged, unlike Unity, where it renames the GameObject.
        /// </summary>
        public override string name => go.name;

        public Rigidbody rigidbody => go.rigidbody;
        public Collider collider => go.collider;
        public Renderer renderer => go.renderer;
        public AudioSource audio => go.audio;

        public Component GetComponent(Type type) => go.GetComponent(type);
        public T GetComponent<T>() where T : Component => go.GetComponent<T>();
        public T[] GetComponents<T>() where T : Component => go.GetComponents<T>();
        public T GetComponentInChildren<T>() where T : Component => go.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() where T : Component => go.GetComponentsInChildren<T>();

        // Called on the copy after Instantiate has copied the fields.
        internal virtual void Cloned() { }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RPC : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;

        /// <summary>
        /// Only the one-type form is here; Unity also has constructors taking two or three types,
        /// kept in m_Type1 and m_Type2.
        /// </summary>
        public RequireComponent(Type requiredComponent) => m_Type0 = requiredComponent;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }
}
