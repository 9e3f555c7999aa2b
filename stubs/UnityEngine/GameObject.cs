// Stand-in for the Unity engine's GameObject: a named, tagged, layered holder of components (its Transform first),
// in the scene or a prefab; finds objects, adds components (with [RequireComponent]) and sends messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> comps = new List<Component>();
        internal bool inScene;
        /// <summary>
        /// Any value is accepted here; Unity rejects a layer outside 0 to 31.
        /// </summary>
        public int layer;
        /// <summary>
        /// Any string is accepted here; Unity rejects a tag that is not defined in the tag manager.
        /// </summary>
        public string tag = "Untagged";

        public GameObject(string name)
        {
            objName = name;
            Host.Created(this);
            AddComponent(typeof(Transform));
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type t in components)
                AddComponent(t);
        }

        // A bare object for Instantiate, which adds the copied components itself.
        internal GameObject(string name, bool bare)
        {
            objName = name;
            Host.Created(this);
        }

        public Transform transform => (Transform)comps[0];

        public Rigidbody rigidbody => GetComponent<Rigidbody>();
        public Collider collider => GetComponent<Collider>();
        public Renderer renderer => GetComponent<Renderer>();
        public AudioSource audio => GetComponent<AudioSource>();

        public Component AddComponent(Type type)
        {
            // Only the first type named by each RequireComponent is added here; Unity also adds
            // its second and third types.
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (rc.m_Type0 != null && !rc.m_Type0.IsAbstract && GetComponent(rc.m_Type0) == null)
                    AddComponent(rc.m_Type0);
            Component c = Attach(type);
            Host.Added(c);
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        internal Component Attach(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            // As the engine's serializer does, a script's serialized [Serializable] class fields are never null.
            if (c is MonoBehaviour)
                for (Type t = type; t != typeof(MonoBehaviour); t = t.BaseType)
                    foreach (System.Reflection.FieldInfo f in t.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
                        if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && f.GetValue(c) == null && f.FieldType.IsClass && !f.FieldType.IsArray
                            && f.FieldType.IsDefined(typeof(SerializableAttribute), false) && f.FieldType.GetConstructor(Type.EmptyTypes) != null && !typeof(Object).IsAssignableFrom(f.FieldType))
                            f.SetValue(c, Activator.CreateInstance(f.FieldType));
            comps.Add(c);
            return c;
        }

        public Component GetComponent(Type type) => comps.Find(c => type.IsInstanceOfType(c));
        public T GetComponent<T>() where T : Component => (T)GetComponent(typeof(T));

        public T[] GetComponents<T>() where T : Component
        {
            List<T> found = new List<T>();
            foreach (Component c in comps)
                if (c is T t) found.Add(t);
            return found.ToArray();
        }

        // Searches this object, then its descendants depth first.
        public T[] GetComponentsInChildren<T>() where T : Component
        {
            List<T> found = new List<T>();
            Collect(found);
            return found.ToArray();
        }

        public T GetComponentInChildren<T>() where T : Component
        {
            T[] all = GetComponentsInChildren<T>();
            return all.Length > 0 ? all[0] : null;
        }

        void Collect<T>(List<T> found)
        {
            foreach (Component c in comps)
                if (c is T t) found.Add(t);
            foreach (Transform child in transform.kids)
                child.go.Collect(found);
        }

        // Calls the method on every script here that has it (any visibility, no or one parameter).
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            if (!inScene) return;
            bool received = false;
            foreach (Component c in comps.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed)
                    received |= Host.Call(mb, methodName, value, true);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        // The first active scene object of that name.
        public static GameObject Find(string name) => Host.Objects().Find(g => g.name == name && !g.destroyed);

        /// <summary>
        /// A tag that is not defined gives an empty array in this stub, unlike Unity, which throws.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return Host.Objects().FindAll(g => g.tag == tag && !g.destroyed).ToArray();
        }
    }
}
