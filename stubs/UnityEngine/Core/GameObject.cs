// Stand-in for Unity's UnityEngine.GameObject: components, activation, tags/layers, Find rules (scene objects only; Find skips inactive ones).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        // Root objects of the scene, in order. Prefab assets (and trees being built) are not in the scene.
        internal static readonly List<GameObject> sceneRoots = new List<GameObject>();

        internal readonly List<Component> components = new List<Component>();
        internal bool isAsset;            // prefab asset or a tree under construction: no life cycle, not found
        internal bool dontDestroyOnLoad;
        bool active = true;
        string objTag = "Untagged";

        /// <summary>
        /// Every GameObject here carries a RectTransform; in Unity a GameObject created in code
        /// gets a plain Transform, and RectTransform is the UI subclass.
        /// </summary>
        public RectTransform transform { get; }
        /// <summary>
        /// Any int is accepted here; Unity allows only layers 0 to 31 and logs an error otherwise.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any other string is taken as the tag here; Unity throws when the tag is not one defined
        /// in its tag manager.
        /// </summary>
        public string tag { get => objTag; set => objTag = string.IsNullOrEmpty(value) ? "Untagged" : value; }
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public bool isStatic { get; set; }
        public GameObject gameObject => this;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }
        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (Type t in components) AddComponent(t);
        }
        internal GameObject(string name, bool asAsset)
        {
            this.name = name ?? "";
            isAsset = asAsset;
            transform = new RectTransform();
            transform.gameObject = this;
            components.Add(transform);
            if (!asAsset) sceneRoots.Add(this);
        }

        public bool CompareTag(string tag) => objTag == tag;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type)) return transform;
            if (type.IsAbstract || !typeof(Component).IsAssignableFrom(type)) throw new ArgumentException("AddComponent: " + type + " is not a concrete Component type");
            // The component knows its GameObject before its constructor runs (so constructors may use gameObject/transform).
            var c = (Component)RuntimeHelpers.GetUninitializedObject(type);
            // RequireComponent attributes on the added type are not acted on here; Unity adds the
            // required components along with the new one.
            c.InitObject();
            c.gameObject = this;
            components.Add(c);
            var ctor = type.GetConstructor(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            try { ctor?.Invoke(c, null); }
            catch (System.Reflection.TargetInvocationException e) { components.Remove(c); System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
            if (!isAsset && activeInHierarchy && c is Behaviour b) EngineLoop.Awaken(b);
            return c;
        }

        public T GetComponent<T>() { foreach (Component c in components) if (c is T t) return t; return default; }
        public Component GetComponent(Type type) { foreach (Component c in components) if (type.IsInstanceOfType(c)) return c; return null; }
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            foreach (GameObject go in DepthFirst(includeInactive)) { T t = go.GetComponent<T>(); if (t != null) return t; }
            return default;
        }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => DepthFirst(includeInactive).SelectMany(go => go.components.OfType<T>()).ToArray();

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (Transform t = transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy) { T c = t.gameObject.GetComponent<T>(); if (c != null) return c; }
            return default;
        }

        // Self and descendants, depth-first in sibling order; inactive branches are skipped unless includeInactive.
        internal IEnumerable<GameObject> DepthFirst(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            var stack = new Stack<Transform>();
            stack.Push(transform);
            while (stack.Count > 0)
            {
                Transform t = stack.Pop();
                if (!includeInactive && !t.gameObject.activeSelf) continue;
                yield return t.gameObject;
                for (int i = t.children.Count - 1; i >= 0; i--) stack.Push(t.children[i]);
            }
        }

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool wasActive = activeInHierarchy;
            active = value;
            if (isAsset) return;
            if (wasActive && !value) EngineLoop.Deactivate(this);
            else if (!wasActive && activeInHierarchy) EngineLoop.WakeTree(this);
        }

        // Turns a tree built as an asset/under construction into a live scene tree and runs its Awake/OnEnable.
        internal void SetLive()
        {
            foreach (GameObject go in DepthFirst(true)) go.isAsset = false;
            if (transform.parent == null && !sceneRoots.Contains(this)) sceneRoots.Add(this);
            if (activeInHierarchy) EngineLoop.WakeTree(this);
        }

        internal static IEnumerable<GameObject> AllSceneObjects() => sceneRoots.ToArray().SelectMany(r => r.DepthFirst(true));

        // Plain names match any active object by name; "A/B" matches a path ending anywhere; "/A/B" starts at a root.
        public static GameObject Find(string name)
        {
            if (name == null) return null;
            bool rooted = name.StartsWith("/");
            string[] parts = name.Trim('/').Split('/');
            foreach (GameObject go in AllSceneObjects())
            {
                if (!go.activeInHierarchy || go.name != parts[parts.Length - 1]) continue;
                Transform t = go.transform;
                bool ok = true;
                for (int i = parts.Length - 2; i >= 0 && ok; i--)
                {
                    t = t.parent;
                    ok = t != null && t.name == parts[i];
                }
                if (ok && (!rooted || t.parent == null)) return go;
            }
            return null;
        }
        public static GameObject FindWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();
        /// <summary>
        /// A tag that was never defined gives an empty array here, and null from FindWithTag; Unity
        /// throws a UnityException for a tag not defined in its tag manager.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) => AllSceneObjects().Where(go => go.activeInHierarchy && go.objTag == tag).ToArray();
    }
}
