// Stand-in for the game engine's object model: objects, game objects, components, the hierarchy and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        string objectName;
        internal bool destroyed;

        public virtual string name { get => objectName; set => objectName = value; }

        /// <summary>False for null and for a destroyed object, as the engine's own test is.</summary>
        public static implicit operator bool(Object o) => o is not null && !o.destroyed;

        public static T Instantiate<T>(T original) where T : Object
        {
            if (original is GameObject go)
                return (T)(Object)EngineHost.Clone(go);
            Component c = (Component)(Object)original;
            GameObject clone = EngineHost.Clone(c.gameObject);
            return (T)(Object)clone.components[c.gameObject.components.IndexOf(c)];
        }

        /// <summary>Takes effect at the end of the frame.</summary>
        public static void Destroy(Object o)
        {
            if (o) EngineHost.destroyQueue.Add(o);
        }
    }

    public class HideInInspector : Attribute { }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true;
        /// <summary>A prefab is an asset: it is not part of the running scene.</summary>
        internal bool prefab;

        public GameObject() : this("New Game Object") { }

        /// <summary>
        /// Unlike Unity, where a new GameObject gets a plain Transform, each object here starts
        /// with a RectTransform, and transform reads it as components[0].
        /// </summary>
        public GameObject(string name)
        {
            this.name = name;
            Attach(new RectTransform());
            EngineHost.objects.Add(this);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public bool activeSelf => active;
        public bool activeInHierarchy => active && !prefab && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only sets the flag: no OnEnable or OnDisable is sent, unlike Unity, and Awake and Start
        /// of newly active scripts wait for the start of the next frame.
        /// </summary>
        public void SetActive(bool value) => active = value;

        internal void Attach(Component c)
        {
            c.go = this;
            components.Add(c);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type);
            Attach(c);
            EngineHost.FillFields(c);
            if (c is TextMesh && GetComponent<Renderer>() == null)
                AddComponent<MeshRenderer>();
            EngineHost.Added(c);
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
    }

    public class Component : Object
    {
        internal GameObject go;
        internal bool awoken, started;

        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public override string name { get => go.name; set => go.name = value; }
        public T GetComponent<T>() => go.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>Runs the routine at once up to its first yield.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine c = new Coroutine { routine = routine, owner = this };
            EngineHost.coroutines.Add(c);
            c.Step();
            return c;
        }

        public void StopCoroutine(Coroutine c)
        {
            if (c != null) c.done = true;
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in EngineHost.coroutines)
                if (c.owner == this) c.done = true;
        }
    }

    public class Transform : Component, IEnumerable
    {
        Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        /// <summary>
        /// Plain fields here: position is not derived from the parent chain as Unity's is.
        /// </summary>
        public Vector3 position, localPosition, localEulerAngles;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get => parentTransform; set => SetParent(value); }

        public void SetParent(Transform p) => SetParent(p, true);

        /// <summary>
        /// worldPositionStays is ignored, unlike Unity, which keeps the world position by changing
        /// the local one.
        /// </summary>
        public void SetParent(Transform p, bool worldPositionStays)
        {
            parentTransform?.children.Remove(this);
            parentTransform = p;
            p?.children.Add(this);
        }

        /// <summary>Walks a copy of the children, so that destroying them on the way is safe.</summary>
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    public class RectTransform : Transform
    {
        public Rect rect;
    }

    public class YieldInstruction { }

    public class WaitForEndOfFrame : YieldInstruction { }

    public class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal IEnumerator routine;
        internal MonoBehaviour owner;
        internal bool done;
        internal int frame;
        internal float time;

        internal void Step()
        {
            try
            {
                if (!routine.MoveNext())
                    done = true;
                frame = EngineHost.frameCount;
                time = Time.time;
            }
            catch (Exception e)
            {
                done = true;
                EngineHost.Report(e);
            }
        }

        /// <summary>Whether what the routine waits on has come, outside the end of the frame.</summary>
        internal bool Ready()
        {
            switch (routine.Current)
            {
                case null: return EngineHost.frameCount > frame;
                case WaitForEndOfFrame _: return false;
                case WaitForSeconds w: return Time.time >= time + w.seconds;
                case Coroutine c: return c.done;
                case WWW w: return w.isDone;
                case AsyncOperation a: return a.isDone;
                default: return EngineHost.frameCount > frame;
            }
        }
    }
}
