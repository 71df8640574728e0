// A stand-in for the Unity engine: the object model (objects, GameObject, components, Transform).
// Only the members that the game's scripts and its start call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum FindObjectsSortMode { None }

#pragma warning disable CS0660, CS0661 // as in the engine, == tells a destroyed object from a live one
    public class Object
    {
        internal bool destroyed;
        public virtual string name { get; set; }

        private static bool Alive(Object o) => o is not null && !o.destroyed;
        public static bool operator ==(Object a, Object b) => Alive(a) || Alive(b) ? ReferenceEquals(a, b) : true;
        public static bool operator !=(Object a, Object b) => !(a == b);

        /// <summary>Takes effect at the end of the frame.</summary>
        public static void Destroy(Object target) => Engine.destroying.Add(target);

        public static T FindFirstObjectByType<T>() where T : Object => FindObjectsByType<T>(FindObjectsSortMode.None).FirstOrDefault();

        /// <summary>Components on active objects, in hierarchy order.</summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object =>
            GameObject.Hierarchy().SelectMany(g => g.components).OfType<T>().ToArray();
    }
#pragma warning restore CS0660, CS0661

    public sealed class GameObject : Object
    {
        internal static readonly List<Transform> roots = new();
        internal readonly List<Component> components = new();
        private bool active = true;

        public GameObject(string name = "New Game Object", params Type[] components)
        {
            this.name = name;
            transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            transform.gameObject = this;
            this.components.Add(transform);
            roots.Add(transform);
            foreach (Type type in components.Where(t => t != typeof(RectTransform))) AddComponent(type);
        }

        public Transform transform { get; }
        public bool activeSelf => active;
        public bool activeInHierarchy => active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>The active objects, in hierarchy order.</summary>
        internal static IEnumerable<GameObject> Hierarchy() => roots.ToArray().SelectMany(t => t.gameObject.Tree(false));

        /// <summary>This object and its children, depth first.</summary>
        internal IEnumerable<GameObject> Tree(bool includeInactive) => !includeInactive && !activeInHierarchy
            ? Enumerable.Empty<GameObject>()
            : transform.children.ToArray().SelectMany(c => c.gameObject.Tree(includeInactive)).Prepend(this);

        /// <summary>Awake runs at once when the object is active, else when it is activated.</summary>
        public Component AddComponent(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            components.Add(component);
            // Only Awake is sent here; Unity also sends OnEnable to an enabled behaviour right
            // after Awake, and this engine never sends OnEnable.
            component.Wake();
            return component;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public void SetActive(bool value)
        {
            active = value;
            // Deactivating sends no OnDisable here, unlike Unity, which sends it to every enabled
            // behaviour that goes inactive; activating wakes only components not yet awoken.
            foreach (Component c in GetComponentsInChildren<Component>()) c.Wake();
        }

        public static GameObject Find(string name) => Hierarchy().FirstOrDefault(g => g.name == name);

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public bool TryGetComponent<T>(out T component) => (component = GetComponent<T>()) is not null;
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
                if (t.gameObject.GetComponent<T>() is T found) return found;
            return default;
        }
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            Tree(includeInactive).SelectMany(g => g.components).OfType<T>().ToArray();

        internal void Send(string message, object argument)
        {
            foreach (Behaviour b in components.OfType<Behaviour>().ToArray()) if (b.Live) b.Send(message, argument);
        }
    }

    public class Component : Object
    {
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new();
        internal bool awoken, started;

        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);

        internal void Wake()
        {
            if (awoken || !gameObject.activeInHierarchy) return;
            awoken = true;
            Send("Awake");
        }

        /// <summary>Calls the script's method of that name, as the engine sends its messages.</summary>
        internal void Send(string message, object argument = null)
        {
            if (!messages.TryGetValue((GetType(), message), out MethodInfo method))
                messages[(GetType(), message)] = method = GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            // An exception from a script's method reaches the caller unwrapped and stops the whole
            // frame; Unity logs it and goes on with the other scripts.
            method?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, method.GetParameters().Length == 0 ? null : new[] { argument }, null);
        }
    }

    public class Behaviour : Component
    {
        private bool on = true;

        public bool enabled
        {
            get => on;
            set
            {
                bool was = Live;
                on = value;
                if (was && !value && awoken) Send("OnDisable");
            }
        }

        internal bool Live => on && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>
        /// Returns nothing, unlike Unity's, which returns a Coroutine.
        /// </summary>
        public void StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new();
        private Vector3 local;

        public Transform parent { get; private set; }
        public Vector3 localScale { get; set; } = new Vector3(1f, 1f, 1f);

        /// <summary>World position; a child keeps its offset from its parent and moves with it.</summary>
        public Vector3 position
        {
            // Adds only the parent's position, ignoring its scale and rotation, whereas Unity
            // applies the parent's full transform.
            get => parent == null ? local : parent.position + local;
            set => local = parent == null ? value : value - parent.position;
        }

        internal Vector3 lossyScale => parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale);

        public void SetParent(Transform value, bool worldPositionStays = true)
        {
            Vector3 world = position;
            (parent == null ? GameObject.roots : parent.children).Remove(this);
            parent = value;
            (parent == null ? GameObject.roots : parent.children).Add(this);
            if (worldPositionStays) position = world;
        }
    }

    public sealed class RectTransform : Transform { }
}
