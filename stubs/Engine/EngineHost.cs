// Stand-in for the game engine's player loop and scene loading: the host (example/) registers the scenes and runs the frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineHost
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        internal static readonly List<AsyncOperation> loads = new List<AsyncOperation>();
        internal static readonly List<(string name, Action build)> scenes = new List<(string, Action)>();
        internal static int frameCount, pendingRequests;
        internal static int? sceneToLoad;
        internal static KeyCode? keyDown;
        static bool building;
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Every line that Debug.Log and the engine print, in order.</summary>
        public static readonly List<string> Log = new List<string>();
        public static readonly List<Exception> Errors = new List<Exception>();
        public static readonly List<string> OpenedUrls = new List<string>();
        /// <summary>The address of every WWW request, in order.</summary>
        public static readonly List<string> Requests = new List<string>();
        public static Action<string> Output = Console.WriteLine;
        public static bool QuitCalled;
        /// <summary>The image file that the camera sees.</summary>
        public static string CameraImage;
        public static string ActiveScene { get; private set; }

        public static int PendingRequests => pendingRequests;

        public static IReadOnlyList<Component> Components(GameObject go) => go.components.ToList();

        public static IEnumerable<GameObject> Objects => objects.Where(g => !g.destroyed && !g.prefab).ToList();

        /// <summary>The folder kept between runs: persistentDataPath and dataPath, with PlayerPrefs beside them.</summary>
        public static void SetDataFolder(string folder)
        {
            string data = Path.Combine(Path.GetFullPath(folder), "data");
            Directory.CreateDirectory(data);
            Application.persistentDataPath = Application.dataPath = data;
            PlayerPrefs.Load(Path.Combine(Path.GetFullPath(folder), "prefs.txt"));
            // A new data folder is a new device, where Facebook is not signed in yet.
            FB.IsLoggedIn = false;
        }

        public static void RegisterScene(string name, Action build) => scenes.Add((name, build));

        /// <summary>Marks an object as an asset that the scene does not run, as a prefab is.</summary>
        public static GameObject Prefab(GameObject go)
        {
            go.prefab = true;
            return go;
        }

        public static void PressKey(KeyCode key) => keyDown = key;

        public static void LoadScene(int index)
        {
            foreach (GameObject g in objects.ToList())
                DestroyTree(g);
            coroutines.Clear();
            destroyQueue.Clear();
            loads.Clear();
            ActiveScene = scenes[index].name;
            building = true;
            try { scenes[index].build(); }
            finally { building = false; }
            Awaken();
        }

        /// <summary>
        /// Each frame adds a fixed 1/60 second, unlike Unity's measured frame time, so
        /// WaitForSeconds(1) resumes after about 60 frames.
        /// </summary>
        public static void Frame()
        {
            frameCount++;
            Time.deltaTime = 1 / 60f;
            Time.time += Time.deltaTime;
            // Progress rises by 0.25 each frame: 0.25, 0.5, 0.75, 1, and on the fifth Frame after
            // the operation was made it is done and its scene loads at the end of that frame.
            foreach (AsyncOperation op in loads.ToList())
            {
                if (op.progress >= 1)
                {
                    op.isDone = true;
                    loads.Remove(op);
                    sceneToLoad = op.sceneIndex;
                }
                else op.progress += 0.25f;
            }
            foreach (MonoBehaviour b in Awaken())
                if (b.started && Alive(b)) Call(b, "Update");
            foreach (Coroutine c in coroutines.ToList())
                if (!c.done && Alive(c.owner) && c.Ready()) c.Step();
            foreach (MonoBehaviour b in Running())
                if (b.started && Alive(b)) Call(b, "LateUpdate");
            foreach (Coroutine c in coroutines.ToList())
                if (!c.done && Alive(c.owner) && c.routine.Current is WaitForEndOfFrame) c.Step();
            coroutines.RemoveAll(c => c.done || !Alive(c.owner));
            foreach (Object o in destroyQueue.ToList())
            {
                destroyQueue.Remove(o);
                if (o is GameObject g) DestroyTree(g);
                else if (o is Component comp && !(comp is Transform)) { comp.destroyed = true; comp.go.components.Remove(comp); }
                else o.destroyed = true;
            }
            keyDown = null;
            if (sceneToLoad is int index)
            {
                sceneToLoad = null;
                LoadScene(index);
            }
        }

        internal static void Print(string line)
        {
            Log.Add(line);
            Output?.Invoke(line);
        }

        internal static void Report(Exception e)
        {
            if (e is TargetInvocationException t && t.InnerException != null) e = t.InnerException;
            Errors.Add(e);
            Print("Exception: " + e);
        }

        internal static int SceneIndex(string name) => scenes.FindIndex(s => s.name == name);

        static bool Alive(Behaviour b) => b && b.go.activeInHierarchy && b.enabled;

        static List<MonoBehaviour> Running() =>
            objects.Where(g => !g.destroyed && g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();

        /// <summary>Awake on every new component of an active object, then Start; gives the components it walked.</summary>
        static List<MonoBehaviour> Awaken()
        {
            List<MonoBehaviour> running = Running();
            foreach (MonoBehaviour b in running)
                if (!b.awoken) { b.awoken = true; Call(b, "Awake"); }
            foreach (MonoBehaviour b in running)
                if (!b.started && Alive(b)) { b.started = true; Call(b, "Start"); }
            return running;
        }

        /// <summary>A component added while the game runs wakes at once, as the engine does.</summary>
        internal static void Added(Component c)
        {
            if (!building && c is MonoBehaviour b && c.go.activeInHierarchy && !b.awoken)
            {
                b.awoken = true;
                Call(b, "Awake");
            }
        }

        /// <summary>
        /// Only Awake, Start, Update and LateUpdate are ever sent, found by name at any access
        /// level in the type or its bases; OnEnable, OnDisable, OnDestroy and Unity's other
        /// messages are never called.
        /// </summary>
        static void Call(Component c, string name)
        {
            Type type = c.GetType();
            if (!methods.TryGetValue((type, name), out MethodInfo m))
            {
                for (Type t = type; m == null && t != null; t = t.BaseType)
                    m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                methods[(type, name)] = m;
            }
            if (m == null) return;
            try { m.Invoke(c, null); }
            catch (Exception e) { Report(e); }
        }

        static void DestroyTree(GameObject g)
        {
            if (g.destroyed) return;
            g.destroyed = true;
            foreach (Component c in g.components) c.destroyed = true;
            foreach (Transform child in g.transform.children.ToList()) DestroyTree(child.go);
            g.transform.SetParent(null);
            objects.Remove(g);
        }

        /// <summary>Each public field of a UI component, Transform or GameObject type that a scene would set gets a new child object.</summary>
        internal static void FillFields(Component c)
        {
            Assembly engine = typeof(EngineHost).Assembly;
            if (c.GetType().Assembly == engine) return;
            foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                Type t = f.FieldType;
                bool ui = t == typeof(GameObject) || typeof(Transform).IsAssignableFrom(t)
                    || (typeof(Component).IsAssignableFrom(t) && t.Assembly == engine && (t.Namespace == "UnityEngine.UI" || t.Namespace == "TMPro"));
                // A field that is already set is left alone, so a scene's own assignments win;
                // Unity would leave the rest null instead of creating objects for them.
                if (!ui || f.GetValue(c) != null) continue;
                GameObject child = new GameObject(f.Name);
                child.transform.SetParent(c.transform, false);
                f.SetValue(c, t == typeof(GameObject) ? child : typeof(Transform).IsAssignableFrom(t) ? child.transform : (object)child.AddComponent(t));
            }
        }

        /// <summary>Copies an object with its components, their field values and its children; references inside the copy point at the copy.</summary>
        internal static GameObject Clone(GameObject source)
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject root = CloneTree(source, map);
            foreach (KeyValuePair<Object, Object> pair in map)
                if (pair.Key is Component from) CopyFields(from, (Component)pair.Value, map);
            root.name = source.name + "(Clone)";
            if (!building)
                foreach (Object o in map.Values)
                    if (o is Component c) Added(c);
            return root;
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject go = new GameObject(source.name) { active = source.active };
            map[source] = go;
            map[source.transform] = go.transform;
            foreach (Component c in source.components.Skip(1))
            {
                Component copy = (Component)Activator.CreateInstance(c.GetType());
                go.Attach(copy);
                map[c] = copy;
            }
            foreach (Transform child in source.transform.children)
                CloneTree(child.go, map).transform.SetParent(go.transform);
            return go;
        }

        /// <summary>
        /// Every field, private ones included, is copied, while Unity's Instantiate copies only
        /// serialized fields; Transform fields other than Vector3 are skipped so the copy keeps its
        /// own parent and children.
        /// </summary>
        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != typeof(Component); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!(t == typeof(Transform) && f.FieldType != typeof(Vector3)))
                        f.SetValue(to, MapValue(f.GetValue(from), map));
        }

        static object MapValue(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o)
                return map.TryGetValue(o, out Object mapped) ? mapped : o;
            if (value is Events.UnityEventBase e)
                return e.Copy(target => target is Object t && map.TryGetValue(t, out Object m) ? m : target);
            if (value is IList list && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>))
            {
                IList copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list) copy.Add(MapValue(item, map));
                return copy;
            }
            return value;
        }
    }
}
