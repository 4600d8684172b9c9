// Stand-in for the Unity engine (UnityEngine): GameObject, the holder of components, with active state, tag and layer.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform _transform;
        internal bool _activeSelf = true;
        internal bool asset;   // marked as an asset (prefab) living outside the scene
        internal bool kept;    // DontDestroyOnLoad

        /// <summary>
        /// Any string is accepted as a tag here, unlike Unity, which throws when a tag that is not
        /// defined in the project is set.
        /// </summary>
        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            Attach(new Transform());
            Core.Register(this);
        }

        public Transform transform { get { return _transform; } }

        public GameObject gameObject { get { return this; } }

        public bool activeSelf { get { return _activeSelf; } }

        public bool activeInHierarchy
        {
            get
            {
                if (!_activeSelf) return false;
                Transform p = _transform._parent;
                return (object)p == null || p.gameObject.activeInHierarchy;
            }
        }

        // An asset (or a child of one) lives outside the scene.
        internal bool IsAsset
        {
            get
            {
                for (Transform t = _transform; (object)t != null; t = t._parent)
                    if (t.gameObject.asset) return true;
                return false;
            }
        }

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            _activeSelf = value;
            Core.RefreshTree(this);
        }

        public bool CompareTag(string tag)
        {
            return this.tag == tag;
        }

        internal void Attach(Component c)
        {
            c.gameObject = this;
            Transform t = c as Transform;
            if (t != null)
            {
                if ((object)_transform != null)
                {
                    // A Transform subtype (RectTransform) takes the place of the plain Transform.
                    Transform old = _transform;
                    t._localPosition = old._localPosition;
                    t._localRotation = old._localRotation;
                    t._localScale = old._localScale;
                    t._parent = old._parent;
                    if ((object)t._parent != null) t._parent.children[t._parent.children.IndexOf(old)] = t;
                    t.children.AddRange(old.children);
                    foreach (Transform child in t.children) child._parent = t;
                    old.children.Clear();
                    old.destroyed = true;
                    components[0] = t;
                }
                else components.Insert(0, t);
                _transform = t;
            }
            else components.Add(c);
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null) Core.behaviours.Add(mb);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            Component c = (Component)Activator.CreateInstance(componentType, true);
            Attach(c);
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null) Core.Refresh(mb);
            return c;
        }

        // ---- GetComponent family ----

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            Collect(this, typeof(T), list);
            return list.ToArray();
        }

        private static void Collect<T>(GameObject go, Type type, List<T> list)
        {
            foreach (Component c in go.components)
                if (!c.destroyed && type.IsInstanceOfType(c)) list.Add((T)(object)c);
        }

        // Found only on active objects, as Unity does by default.
        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> list = new List<T>();
            CollectInChildren(this, typeof(T), includeInactive, list);
            return list.ToArray();
        }

        private static void CollectInChildren<T>(GameObject go, Type type, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            Collect(go, type, list);
            foreach (Transform child in go._transform.children)
                CollectInChildren(child.gameObject, type, includeInactive, list);
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = _transform; (object)t != null; t = t._parent)
            {
                if (!t.gameObject.activeInHierarchy) continue;
                Component c = t.gameObject.GetComponent(typeof(T));
                if ((object)c != null) return (T)(object)c;
            }
            return default(T);
        }

        // ---- Find by tag: active scene objects ----

        public static GameObject FindGameObjectWithTag(string tag)
        {
            GameObject[] all = FindGameObjectsWithTag(tag);
            return all.Length > 0 ? all[0] : null;
        }

        /// <summary>
        /// A tag that is not defined gives an empty array here (and null from
        /// FindGameObjectWithTag), unlike Unity, which throws for it.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            List<GameObject> list = new List<GameObject>();
            foreach (GameObject go in Core.objects)
                if (!go.destroyed && go.tag == tag && go.activeInHierarchy && !go.IsAsset) list.Add(go);
            return list.ToArray();
        }
    }
}
