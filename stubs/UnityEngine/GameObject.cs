// Stand-in for UnityEngine.GameObject: a named, tagged object in the hierarchy holding components.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> mComponents = new List<Component>();
        internal bool mActiveSelf = true;
        internal bool mKept;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Engine.AttachComponent(this, new Transform());
            Engine.Register(this);
            foreach (var type in components) AddComponent(type);
        }

        /// <summary>
        /// Any string is accepted here; Unity throws when the tag is not defined in the Tag
        /// Manager.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }

        public Transform transform { get { return (Transform)mComponents[0]; } }
        public GameObject gameObject { get { return this; } }

        public Camera camera { get { return GetComponent<Camera>(); } }
        public Collider collider { get { return GetComponent<Collider>(); } }
        public Renderer renderer { get { return GetComponent<Renderer>(); } }

        public bool activeSelf { get { return mActiveSelf; } }

        public bool activeInHierarchy
        {
            get
            {
                for (var t = transform; t != null; t = t.parent)
                {
                    if (!t.gameObject.mActiveSelf) return false;
                }
                return !mDestroyed;
            }
        }

        /// <summary>Turns the object on or off; behaviours get Awake/OnEnable or OnDisable as their hierarchy state changes.</summary>
        public void SetActive(bool value)
        {
            if (mActiveSelf == value) return;
            Engine.ChangeHierarchy(this, () => mActiveSelf = value);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type componentType) { return Engine.AddComponent(this, componentType); }

        public T GetComponent<T>()
        {
            foreach (var c in mComponents)
            {
                if (c is T t && !c.mDestroyed) return t;
            }
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            return mComponents.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.mDestroyed);
        }

        /// <summary>The first component whose class has that name.</summary>
        public Component GetComponent(string type)
        {
            return mComponents.FirstOrDefault(c => !c.mDestroyed && (c.GetType().Name == type || c.GetType().FullName == type));
        }

        public T[] GetComponents<T>()
        {
            return mComponents.Where(c => !c.mDestroyed).OfType<T>().ToArray();
        }

        /// <summary>Depth first, this object first; only active objects count.</summary>
        public T GetComponentInChildren<T>()
        {
            foreach (var go in SelfAndDescendants(false))
            {
                T found = go.GetComponent<T>();
                if (found != null) return found;
            }
            return default(T);
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return SelfAndDescendants(includeInactive).SelectMany(go => go.GetComponents<T>()).ToArray();
        }

        internal IEnumerable<GameObject> SelfAndDescendants(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (var child in transform.Children)
            {
                foreach (var go in child.gameObject.SelfAndDescendants(includeInactive)) yield return go;
            }
        }

        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }

        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }

        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

        /// <summary>Calls the method of that name (public or not, with no parameter or one) on every script of this active object.</summary>
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            if (activeInHierarchy)
            {
                foreach (var mb in mComponents.OfType<MonoBehaviour>().ToArray())
                {
                    if (!mb.mDestroyed && Engine.CallMethod(mb, methodName, value)) received = true;
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        /// <summary>An active object by name, or by path ("Root/Child", "/Root" for a root) through the hierarchy.</summary>
        public static GameObject Find(string name)
        {
            if (name == null) return null;
            if (!name.Contains("/")) return Engine.AllObjects().FirstOrDefault(go => go.name == name && go.activeInHierarchy);

            bool rootOnly = name.StartsWith("/");
            string path = name.TrimStart('/');
            int slash = path.IndexOf('/');
            string first = slash < 0 ? path : path.Substring(0, slash);
            string rest = slash < 0 ? null : path.Substring(slash + 1);
            foreach (var go in Engine.AllObjects())
            {
                if (go.name != first || (rootOnly && go.transform.parent != null)) continue;
                Transform t = rest == null ? go.transform : go.transform.Find(rest);
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            return null;
        }

        public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            // An undefined tag matches nothing and gives null here, unlike Unity, which throws.
            return Engine.AllObjects().FirstOrDefault(go => go.tag == tag && go.activeInHierarchy);
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return Engine.AllObjects().Where(go => go.tag == tag && go.activeInHierarchy).ToArray();
        }
    }
}
