// Stand-in for UnityEngine.GameObject and Component: the scene graph (objects carrying components,
// active state, component look-ups, messages by method name). "Blank" objects are the parts of a
// prefab placeholder (see Resources): asked for a component they lack, they add a blank one (a script gets
// blank parts for its serialized fields, as a placeholder's script does), but none of a kind they already carry.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool isAsset, blank, keepOnLoad;
        bool active = true;

        public GameObject() : this("New Game Object") {}

        public GameObject(string name) : this(name, false) {}

        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (Type t in components) AddComponent(t);
        }

        /// <summary>An asset object (prefab placeholder or a part made before attaching) is outside the scene.</summary>
        internal GameObject(string name, bool asset)
        {
            this.name = name;
            isAsset = asset;
            transform = new Transform();
            transform.gameObject = this;
            components.Add(transform);
            if (!asset) EngineHost.roots.Add(this);
        }

        public Transform transform { get; private set; }
        public GameObject gameObject { get { return this; } }
        /// <summary>
        /// Any int is stored here, while Unity accepts only layers 0 to 31 and logs an error for
        /// any other value.
        /// </summary>
        public int layer { get; set; }
        public bool isStatic { get; set; }
        /// <summary>
        /// Any string is accepted here, while Unity throws when the tag is not defined in the
        /// project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool activeSelf { get { return active; } }

        public bool activeInHierarchy
        {
            get { return active && !destroyed && (transform.parent != null ? transform.parent.gameObject.activeInHierarchy : !isAsset); }
        }

        public bool CompareTag(string tag) { return this.tag == tag; }

        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public Collider collider { get { return GetComponent<Collider>(); } }
        public Animation animation { get { return GetComponent<Animation>(); } }
        public Camera camera { get { return GetComponent<Camera>(); } }

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool before = activeInHierarchy;
            active = value;
            if (before != activeInHierarchy) Activate(this, !before);
        }

        /// <summary>Awake/OnEnable (or OnDisable and coroutine stop) through the part of the hierarchy that changed.</summary>
        internal static void Activate(GameObject go, bool on)
        {
            foreach (MonoBehaviour b in go.components.OfType<MonoBehaviour>().ToList()) {
                if (b.destroyed) continue;
                if (on) {
                    if (!b.awoken) { b.awoken = true; EngineHost.Call(b, "Awake", null); }
                    if (b.enabled && !b.destroyed && go.activeInHierarchy) EngineHost.Call(b, "OnEnable", null);
                } else {
                    if (b.enabled && b.awoken) EngineHost.Call(b, "OnDisable", null);
                    EngineHost.StopCoroutines(b);
                }
            }
            foreach (Transform child in go.transform.children.ToList())
                if (child.gameObject.activeSelf) Activate(child.gameObject, on);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type) { return AddComponent(type, -1); }

        /// <summary>fillDepth >= 0: a blank part's script, whose serialized fields get blank parts (Resources.Fill) before it wakes.</summary>
        internal Component AddComponent(Type type, int fillDepth)
        {
            if (type == typeof(Transform)) return transform;
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type required in new[] { r.m_Type0, r.m_Type1 })
                    if (required != null && Find(required) == null && Concrete(required) != null) AddComponent(Concrete(required));
            EngineHost.constructingOwner = this;
            Component c;
            try { c = (Component)Activator.CreateInstance(type, true); }
            finally { EngineHost.constructingOwner = null; }
            c.gameObject = this;
            components.Add(c);
            MonoBehaviour b = c as MonoBehaviour;
            // A blank part's script has its serialized fields before it wakes, as a loaded prefab's has.
            if (b != null && fillDepth >= 0) Resources.Fill(c, fillDepth);
            if (b != null && activeInHierarchy) {
                b.awoken = true;
                EngineHost.Call(b, "Awake", null);
                if (b.enabled && !b.destroyed && activeInHierarchy) EngineHost.Call(b, "OnEnable", null);
            }
            return c;
        }

        /// <summary>The type a blank part adds when asked for <paramref name="type"/> (null: none fits).</summary>
        internal static Type Concrete(Type type)
        {
            if (type == typeof(Renderer)) return typeof(MeshRenderer);
            if (type == typeof(Collider)) return typeof(BoxCollider);
            if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type.IsInterface || type.ContainsGenericParameters) return null;
            return type;
        }

        internal Component Find(Type type) { return components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed); }

        Component Blank(Type type)
        {
            Type concrete = blank ? Concrete(type) : null;
            return concrete != null ? AddComponent(concrete, 0) : null;
        }

        /// <summary>A blank part asked for a kind of script it already carries another of (a sprite for a texture: both
        /// widgets) gets none, as the prefab it stands for has none.</summary>
        public Component GetComponent(Type type)
        {
            Type kind = type.BaseType;
            return Find(type) ?? (kind != null && kind.Assembly != typeof(Object).Assembly && Find(kind) != null ? null : Blank(type));
        }
        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(string type) { return components.FirstOrDefault(c => c.GetType().Name == type); }

        public T[] GetComponents<T>() { return components.OfType<T>().ToArray(); }
        public Component[] GetComponents(Type type) { return components.Where(type.IsInstanceOfType).ToArray(); }

        IEnumerable<GameObject> Below(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (Transform child in transform.children.ToList())
                foreach (GameObject go in child.gameObject.Below(includeInactive)) yield return go;
        }

        IEnumerable<GameObject> Above()
        {
            for (Transform t = transform; t != null; t = t.parent) yield return t.gameObject;
        }

        public Component GetComponentInChildren(Type type, bool includeInactive = false)
        {
            return Below(includeInactive).Select(go => go.Find(type)).FirstOrDefault(c => c != null) ?? Blank(type);
        }

        public T GetComponentInChildren<T>() { return (T)(object)GetComponentInChildren(typeof(T)); }
        public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return Below(includeInactive).SelectMany(go => go.GetComponents<T>()).ToArray(); }

        public T GetComponentInParent<T>() { return Above().Where(go => go.activeInHierarchy).SelectMany(go => go.GetComponents<T>()).FirstOrDefault(); }
        public T[] GetComponentsInParent<T>(bool includeInactive = false) { return Above().Where(go => includeInactive || go.activeInHierarchy).SelectMany(go => go.GetComponents<T>()).ToArray(); }

        /// <summary>Calls the method on every script of this active object; true when one had it.</summary>
        internal bool Deliver(string methodName, object value)
        {
            if (!activeInHierarchy) return false;
            bool received = false;
            foreach (MonoBehaviour b in components.OfType<MonoBehaviour>().ToList())
                if (!b.destroyed && EngineHost.Call(b, methodName, value)) received = true;
            return received;
        }

        static void Require(bool received, string methodName, SendMessageOptions options)
        {
            if (!received && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            Require(Deliver(methodName, value), methodName, options);
        }

        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool received = false;
            foreach (GameObject go in Above().ToList()) received |= go.Deliver(methodName, value);
            Require(received, methodName, options);
        }

        public void SendMessageUpwards(string methodName, SendMessageOptions options) { SendMessageUpwards(methodName, null, options); }

        public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool received = false;
            foreach (GameObject go in Below(false).ToList()) received |= go.Deliver(methodName, value);
            Require(received, methodName, options);
        }

        public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }

        /// <summary>The active object of that name; a name with '/' is a path from a root object along active objects.</summary>
        public static GameObject Find(string name)
        {
            string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
            foreach (GameObject go in EngineHost.AllObjects(false)) {
                if (go.name != parts[0] || (name.StartsWith("/") && go.transform.parent != null)) continue;
                if (parts.Length == 1) return go;
                Transform t = go.transform;
                foreach (string part in parts[1].Split('/'))
                    if (t != null) t = t.children.FirstOrDefault(c => c.name == part && c.gameObject.activeSelf) ?? t.Find(part);
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            return null;
        }

        /// <summary>
        /// An undefined tag gives null here, the same as a tag no active object carries, unlike
        /// Unity, which throws for an undefined tag.
        /// </summary>
        public static GameObject FindWithTag(string tag) { return EngineHost.AllObjects(false).FirstOrDefault(go => go.tag == tag); }

        internal void RemoveComponent(Component c)
        {
            if (c is Transform || c.destroyed) return;
            MonoBehaviour b = c as MonoBehaviour;
            if (b != null) {
                if (b.enabled && b.awoken && activeInHierarchy) EngineHost.Call(b, "OnDisable", null);
                if (b.awoken) EngineHost.Call(b, "OnDestroy", null);
                EngineHost.StopCoroutines(b);
            }
            components.Remove(c);
            c.destroyed = true;
        }

        internal void DestroyNow()
        {
            if (destroyed) return;
            bool wasActive = activeInHierarchy;
            foreach (MonoBehaviour b in components.OfType<MonoBehaviour>().ToList())
                if (wasActive && b.enabled && b.awoken) EngineHost.Call(b, "OnDisable", null);
            foreach (Transform child in transform.children.ToList()) child.gameObject.DestroyNow();
            foreach (MonoBehaviour b in components.OfType<MonoBehaviour>().ToList()) {
                if (b.awoken) EngineHost.Call(b, "OnDestroy", null);
                EngineHost.StopCoroutines(b);
            }
            if (transform.parent != null) transform.parent.children.Remove(transform);
            else EngineHost.roots.Remove(this);
            foreach (Component c in components) c.destroyed = true;
            destroyed = true;
        }
    }

    public class Component : Object
    {
        protected Component() { gameObject = EngineHost.constructingOwner; }

        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject != null ? gameObject.transform : null; } }

        public override string name
        {
            get { return gameObject != null ? gameObject.name : base.name; }
            set { if (gameObject != null) gameObject.name = value; else base.name = value; }
        }

        public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }
        public bool CompareTag(string tag) { return gameObject.CompareTag(tag); }

        public Renderer renderer { get { return gameObject.renderer; } }
        public Collider collider { get { return gameObject.collider; } }
        public Animation animation { get { return gameObject.animation; } }
        public Camera camera { get { return gameObject.camera; } }

        public Component GetComponent(Type type) { return gameObject.GetComponent(type); }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive) { return gameObject.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>() { return gameObject.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return gameObject.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return gameObject.GetComponentInParent<T>(); }
        public T[] GetComponentsInParent<T>(bool includeInactive = false) { return gameObject.GetComponentsInParent<T>(includeInactive); }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { gameObject.SendMessage(methodName, value, options); }
        public void SendMessage(string methodName, SendMessageOptions options) { gameObject.SendMessage(methodName, options); }
        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { gameObject.SendMessageUpwards(methodName, value, options); }
        public void SendMessageUpwards(string methodName, SendMessageOptions options) { gameObject.SendMessageUpwards(methodName, options); }
        public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { gameObject.BroadcastMessage(methodName, value, options); }
        public void BroadcastMessage(string methodName, SendMessageOptions options) { gameObject.BroadcastMessage(methodName, options); }
    }
}
