// Stand-in for the Unity engine's player loop and scene management, plus the stand-in-only Host API that a host
// program (or a test) uses to do the engine's part: register scenes and prefabs, load a level, run frames, feed input.
// Also Time, Application and Resources, which read the loop's state.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public static class Host
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> scripts = new List<MonoBehaviour>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
        static readonly Dictionary<(Type, string, bool), MethodInfo> methods = new Dictionary<(Type, string, bool), MethodInfo>();
        static readonly List<MonoBehaviour> deferred = new List<MonoBehaviour>();
        static readonly List<(Object obj, double at)> doomed = new List<(Object, double)>();
        static int prefabDepth, building;
        internal static string pendingLevel;

        public static event Action Resetting;
        public static event Action<string> LevelLoading;
        public static event Action AfterUpdate;
        public static bool isEditor { get; set; }
        public static List<DebugLine> DebugLines { get; } = new List<DebugLine>();

        public static void Reset()
        {
            foreach (GameObject g in objects)
                Forget(g);
            objects.Clear();
            scripts.Clear();
            scenes.Clear();
            prefabs.Clear();
            deferred.Clear();
            doomed.Clear();
            Coroutine.running.Clear();
            pendingLevel = null;
            prefabDepth = building = 0;
            Time.Reset();
            Input.Reset();
            isEditor = false;
            DebugLines.Clear();
            Application.loadedLevelName = "";
            Physics.Reset();
            Resetting?.Invoke();
        }

        public static void RegisterScene(string name, Action build) => scenes[name] = build;

        // Every GameObject made while build runs is a prefab object: outside the scene, never messaged.
        public static GameObject Prefab(string name, Func<GameObject> build)
        {
            prefabDepth++;
            try
            {
                return prefabs[name] = build();
            }
            finally
            {
                prefabDepth--;
            }
        }

        internal static GameObject LoadPrefab(string name) => prefabs.TryGetValue(name, out GameObject g) ? g : null;

        // Replaces the scene's objects by those the scene's builder makes; Awake waits until the builder is done.
        public static void LoadLevel(string name)
        {
            if (!scenes.TryGetValue(name, out Action build))
            {
                Debug.LogError("Level '" + name + "' couldn't be loaded: it is not registered.");
                return;
            }
            foreach (GameObject g in objects.ToArray())
                if (!g.destroyed && g.transform.parentT == null) Kill(g);
            objects.Clear();
            scripts.Clear();
            doomed.Clear();
            Coroutine.running.Clear();
            Application.loadedLevelName = name;
            LevelLoading?.Invoke(name);
            building++;
            try
            {
                build();
            }
            finally
            {
                building--;
            }
            MonoBehaviour[] waiting = deferred.ToArray();
            deferred.Clear();
            foreach (MonoBehaviour mb in waiting)
                if (!mb.destroyed && mb.go.inScene) Wake(mb);
        }

        public static void Frame(float dt)
        {
            Time.frameCount++;
            Time.now += dt;
            Time.deltaTime = dt;
            Phase(null);
            // Fixed steps run until the fixed clock catches up, however many that takes; Unity
            // caps the time one frame may add through Time.maximumDeltaTime.
            while (Time.fixedNow + Time.fixedDeltaTime <= Time.now + 1e-6)
            {
                Time.fixedNow += Time.fixedDeltaTime;
                Time.inFixed = true;
                Time.deltaTime = Time.fixedDeltaTime;
                Phase("FixedUpdate");
                Physics.Step(Time.fixedDeltaTime);
                Time.inFixed = false;
                Time.deltaTime = dt;
            }
            Phase("Update");
            Coroutine.RunAll();
            AfterUpdate?.Invoke();
            Phase("LateUpdate");
            // OnGUI is sent once a frame here, like every other message; Unity sends it several
            // times a frame, once per GUI event.
            Phase("OnGUI");
            for (List<Object> due; (due = Due()).Count > 0;)
                foreach (Object o in due)
                    Kill(o);
            objects.RemoveAll(g => g.destroyed);
            scripts.RemoveAll(s => s.destroyed);
            if (pendingLevel != null)
            {
                string level = pendingLevel;
                pendingLevel = null;
                LoadLevel(level);
            }
            Input.EndFrame();
        }

        public static GameObject Instantiate(Object original, Vector3 position, Quaternion rotation, Action<GameObject> beforeAwake)
        {
            Object clone = Clone(original, position, rotation, beforeAwake);
            return clone as GameObject ?? ((Component)clone).go;
        }

        public static void SetKey(KeyCode key, bool down) => Input.Set(Input.keys, (int)key, down);
        public static void SetMouseButton(int button, bool down) => Input.Set(Input.buttons, button, down);
        public static void SetMousePosition(Vector3 position) => Input.mousePosition = position;

        // ---- engine internals ----

        internal static List<GameObject> Objects() => objects;

        internal static void Created(GameObject g)
        {
            g.inScene = prefabDepth == 0;
            if (g.inScene) objects.Add(g);
        }

        internal static void Added(Component c)
        {
            if (c is MonoBehaviour mb && c.go.inScene)
            {
                scripts.Add(mb);
                Wake(mb);
            }
        }

        static void Wake(MonoBehaviour mb)
        {
            if (building > 0)
                deferred.Add(mb);
            else if (!mb.awoken)
            {
                // Wake sends only Awake; Unity sends OnEnable right after Awake to an enabled
                // script on an active object.
                mb.awoken = true;
                Call(mb, "Awake", null, false);
            }
        }

        static bool Live(MonoBehaviour mb) => mb.awoken && !mb.destroyed && mb.go.inScene;

        // One message to every live, enabled script in creation order; Start first for those not started.
        static void Phase(string message)
        {
            foreach (MonoBehaviour mb in scripts.ToArray())
            {
                if (!Live(mb) || !mb.enabled) continue;
                if (!mb.started)
                {
                    mb.started = true;
                    Call(mb, "Start", null, false);
                    if (!Live(mb) || !mb.enabled) continue;
                }
                if (message != null) Call(mb, message, null, false);
            }
        }

        // The method of that name on the script's class or its bases, any visibility; with an argument a
        // one-parameter method is preferred, else one without parameters.
        internal static MethodInfo Method(Type type, string name, bool withArg)
        {
            if (methods.TryGetValue((type, name, withArg), out MethodInfo found)) return found;
            for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    int n = m.Name == name ? m.GetParameters().Length : 9;
                    if (n == (withArg ? 1 : 0)) found = m;
                    else if (n == 0 && found == null) found = m;
                }
            return methods[(type, name, withArg)] = found;
        }

        // Calls the message if the script has it; exceptions are logged as the engine does. True if it had it.
        internal static bool Call(MonoBehaviour mb, string name, object arg, bool withArg)
        {
            MethodInfo m = Method(mb.GetType(), name, withArg);
            if (m == null) return false;
            try
            {
                object r = m.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, m.GetParameters().Length == 1 ? new[] { arg } : null, null);
                if (r is IEnumerator e) mb.StartCoroutine(e);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return true;
        }

        internal static List<Object> FindAll(Type type, bool first)
        {
            List<Object> found = new List<Object>();
            foreach (GameObject g in objects)
            {
                if (g.destroyed) continue;
                if (type.IsInstanceOfType(g)) found.Add(g);
                foreach (Component c in g.comps)
                    if (type.IsInstanceOfType(c)) found.Add(c);
                if (first && found.Count > 0) break;
            }
            return found;
        }

        internal static void QueueDestroy(Object obj, float t)
        {
            if (obj) doomed.Add((obj, Time.now + t));
        }

        static List<Object> Due()
        {
            List<Object> due = new List<Object>();
            doomed.RemoveAll(d =>
            {
                if (d.at > Time.now + 1e-6) return false;
                due.Add(d.obj);
                return true;
            });
            return due;
        }

        /// <summary>
        /// A dying script gets only OnDestroy here; Unity first sends OnDisable to one that is
        /// enabled on an active object.
        /// </summary>
        static void Kill(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject g)
            {
                g.transform.parentT?.kids.Remove(g.transform);
                KillTree(g);
            }
            else if (o is Transform)
                Debug.LogError("Destroying the Transform component is not permitted; destroy the GameObject instead.");
            else if (o is Component c)
            {
                if (c is MonoBehaviour mb && mb.awoken) Call(mb, "OnDestroy", null, false);
                c.destroyed = true;
                c.go.comps.Remove(c);
            }
            else
                o.destroyed = true;
        }

        static void KillTree(GameObject g)
        {
            foreach (Component c in g.comps.ToArray())
                if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed) Call(mb, "OnDestroy", null, false);
            foreach (Transform k in g.transform.kids.ToArray())
                KillTree(k.go);
            Forget(g);
        }

        static void Forget(GameObject g)
        {
            g.destroyed = true;
            g.inScene = false;
            foreach (Component c in g.comps)
                c.destroyed = true;
        }

        // ---- Instantiate: copies the hierarchy, then the fields with references into it mapped to the copies ----

        internal static Object Clone(Object original, Vector3 position, Quaternion rotation, Action<GameObject> beforeAwake)
        {
            GameObject src = original as GameObject ?? (original as Component)?.go;
            // Unity can also instantiate other objects, such as a ScriptableObject; this stub
            // throws for anything but a GameObject or a component.
            if (src == null) throw new ArgumentException("Instantiate: only GameObjects and components can be cloned here.");
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            List<(Component from, Component to)> made = new List<(Component, Component)>();
            GameObject root = CopyTree(src, null, map, made);
            root.objName = src.objName + "(Clone)";
            foreach ((Component from, Component c) in made)
            {
                for (Type t = c.GetType(); t != typeof(Component); t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        CopyField(f, from, c, map, t.Assembly == typeof(Object).Assembly, 0);
                c.Cloned();
            }
            root.transform.lp = position;
            root.transform.lr = rotation;
            beforeAwake?.Invoke(root);
            if (root.inScene)
            {
                foreach ((Component _, Component c) in made)
                    if (c is MonoBehaviour mb) scripts.Add(mb);
                foreach (MonoBehaviour mb in root.GetComponentsInChildren<MonoBehaviour>())
                    if (!mb.awoken) Wake(mb);
            }
            return (Object)map.GetValueOrDefault(original, root);
        }

        static GameObject CopyTree(GameObject src, Transform parent, Dictionary<object, object> map, List<(Component, Component)> made)
        {
            GameObject g = new GameObject(src.objName, true) { layer = src.layer, tag = src.tag };
            map[src] = g;
            foreach (Component c in src.comps)
            {
                Component copy = g.Attach(c.GetType());
                map[c] = copy;
                made.Add((c, copy));
            }
            g.transform.parentT = parent;
            parent?.kids.Add(g.transform);
            foreach (Transform k in src.transform.kids)
                CopyTree(k.go, g.transform, map, made);
            return g;
        }

        // Engine fields are copied shallowly (arrays and lists anew); a script's public and [SerializeField]
        // fields as the engine serializes them: values, object references, arrays, lists, [Serializable] classes.
        static void CopyField(FieldInfo f, object from, object to, Dictionary<object, object> map, bool engine, int depth)
        {
            if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) return;
            if (!engine && !f.IsPublic && !f.IsDefined(typeof(SerializeField))) return;
            object v = f.GetValue(from);
            if (engine || Serializable(f.FieldType)) f.SetValue(to, Copy(v, map, engine, depth));
        }

        static bool Serializable(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            return t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
                || t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && !t.FullName.StartsWith("System.") && !typeof(Delegate).IsAssignableFrom(t);
        }

        static object Copy(object v, Dictionary<object, object> map, bool engine, int depth)
        {
            switch (v)
            {
                case null:
                case string _:
                case ValueType _:
                    return v;
                case Object o:
                    return map.TryGetValue(o, out object m) ? m : o;
                case Array a:
                    Array na = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++)
                        na.SetValue(Copy(a.GetValue(i), map, engine, depth), i);
                    return na;
                case IList l when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    IList nl = (IList)Activator.CreateInstance(v.GetType());
                    foreach (object e in l)
                        nl.Add(Copy(e, map, engine, depth));
                    return nl;
            }
            if (engine || depth > 7) return v;
            Type t = v.GetType();
            object n = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
                ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
            for (; t != null && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    CopyField(f, v, n, map, false, depth + 1);
            return n;
        }
    }

    public static class Time
    {
        internal static double now, fixedNow;
        internal static bool inFixed;

        // Inside FixedUpdate the time is that of the fixed step.
        public static float time => (float)(inFixed ? fixedNow : now);
        public static float deltaTime { get; internal set; }
        /// <summary>
        /// Fixed at 0.02 here; Unity's default is also 0.02, but scripts there can set
        /// fixedDeltaTime.
        /// </summary>
        public static float fixedDeltaTime => 0.02f;
        /// <summary>
        /// Internal here, while Unity's Time.frameCount can be read by scripts.
        /// </summary>
        internal static int frameCount { get; set; }

        internal static void Reset()
        {
            now = fixedNow = 0;
            inFixed = false;
            deltaTime = 0;
            frameCount = 0;
        }
    }

    public static class Application
    {
        public static string loadedLevelName { get; internal set; } = "";
        /// <summary>
        /// Set by the host through Host.isEditor and false after Host.Reset; in Unity it reflects
        /// whether the code runs inside the Editor.
        /// </summary>
        public static bool isEditor => Host.isEditor;

        // The level replaces the scene at the end of the frame.
        public static void LoadLevel(string name) => Host.pendingLevel = name;
    }

    public static class Resources
    {
        /// <summary>
        /// Only a prefab registered with Host.Prefab under exactly this path is found, else null;
        /// Unity loads any asset kept in a Resources folder.
        /// </summary>
        public static Object Load(string path) => Host.LoadPrefab(path);
    }
}
