// Stand-in for the game engine, not the engine itself: objects, components and behaviours as
// the game's scripts use them. The lifecycle work lives in Engine.cs.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Objects, game objects, components and behaviours keep their own lists and flags, and they
    /// hand creation, destruction, activation and coroutines to Engine. Lookups walk
    /// Engine.objects, Engine.components or a game object's component list in order and return the
    /// first match that is still live.
    /// </summary>
    public class Object
    {
        private static int nextId;
        [NonSerialized] private int instanceId = ++nextId;
        [NonSerialized] internal bool destroyed;
        internal string objectName = "";

        public string name
        {
            get => this is Component c && c.go != null ? c.go.objectName : objectName;
            set
            {
                if (this is Component c && c.go != null)
                    c.go.objectName = value;
                else
                    objectName = value;
            }
        }

        public int GetInstanceID() => instanceId;

        /// <summary>The engine's null rule: a destroyed object compares equal to null.</summary>
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || a.destroyed;
            bool bNull = (object)b == null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => ReferenceEquals(this, other);

        public override int GetHashCode() => instanceId;

        public override string ToString() => name;

        public static void Destroy(Object obj, float t = 0f) => Engine.ScheduleDestroy(obj, t);

        public static T Instantiate<T>(T original) where T : Object
            => (T)Engine.Clone(original, null, false, default, default);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => (T)Engine.Clone(original, null, true, position, rotation);

        public static T FindAnyObjectByType<T>() where T : Object
        {
            foreach (Component c in Engine.components)
            {
                if (c is T t && !c.destroyed && c.go.activeInHierarchy)
                    return t;
            }

            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<T> found = new List<T>();
            foreach (Component c in Engine.components)
            {
                if (c is T t && !c.destroyed && c.go.activeInHierarchy)
                    found.Add(t);
            }

            return found.ToArray();
        }
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Here CreateInstance only runs the constructor, public or not, whereas Unity's
        /// CreateInstance also calls Awake and OnEnable on the new instance.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
    }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal Transform tr;
        [NonSerialized] internal readonly List<Component> comps = new List<Component>();
        [NonSerialized] internal bool activeSelfFlag = true;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            objectName = name;
            Engine.objects.Add(this);
            Engine.Attach(this, new Transform());
        }

        public Transform transform => tr;
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public bool activeInHierarchy => !destroyed && activeSelfFlag && (tr.parentT == null || tr.parentT.go.activeInHierarchy);

        public void SetActive(bool value) => Engine.SetActive(this, value);
        public bool CompareTag(string value) => tag == value;
        public T AddComponent<T>() where T : Component => (T)Engine.AddComponent(this, typeof(T));

        public T GetComponent<T>()
        {
            foreach (Component c in comps)
            {
                if (c is T t)
                    return t;
            }

            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in comps)
            {
                if (type.IsInstanceOfType(c))
                    return c;
            }

            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> found = new List<T>();
            foreach (Component c in comps)
            {
                if (c is T t)
                    found.Add(t);
            }

            return found.ToArray();
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = tr; t != null; t = t.parentT)
            {
                T found = t.go.GetComponent<T>();
                if (found != null)
                    return found;
            }

            return default;
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> found = new List<T>();
            Collect(this, includeInactive, found);
            return found.ToArray();
        }

        private static void Collect<T>(GameObject go, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !go.activeInHierarchy)
                return;
            foreach (Component c in go.comps)
            {
                if (c is T t)
                    found.Add(t);
            }

            foreach (Transform child in go.tr.children)
                Collect(child.go, includeInactive, found);
        }

        /// <summary>
        /// Find compares the whole name only, so "Parent/Child" matches nothing unless an object
        /// has exactly that name, while Unity's Find reads a slash as a path down the hierarchy.
        /// </summary>
        public static GameObject Find(string name)
        {
            foreach (GameObject go in Engine.objects)
            {
                if (go.objectName == name && go.activeInHierarchy)
                    return go;
            }

            return null;
        }

        /// <summary>
        /// A tag that no object carries gives null in this stub, unlike Unity, which throws for a
        /// tag not defined in the tag manager.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (GameObject go in Engine.objects)
            {
                if (go.tag == tag && go.activeInHierarchy)
                    return go;
            }

            return null;
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject go;

        public GameObject gameObject => go;
        public Transform transform => go.tr;
        public T GetComponent<T>() => go.GetComponent<T>();
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        private bool enabledFlag = true;

        /// <summary>Stops the per-frame messages and calls OnDisable/OnEnable; coroutines go on.</summary>
        public bool enabled
        {
            get => enabledFlag;
            set
            {
                if (enabledFlag == value)
                    return;
                enabledFlag = value;
                Engine.EnabledChanged(this);
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken, started, enableCalled;

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
                routine.done = true;
        }
    }

    public class YieldInstruction
    {
    }

    /// <summary>A running coroutine: a stack of nested enumerators and what the top one waits for.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        internal double resumeAt;
        internal int resumeFrame;
        internal Coroutine waitFor;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }
}
