// Stand-in for the Unity engine (UnityEngine): what Object.Instantiate does, copying a whole hierarchy and its components' fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        private class ByReference : IEqualityComparer<Object>
        {
            public bool Equals(Object a, Object b) { return ReferenceEquals(a, b); }
            public int GetHashCode(Object o) { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(o); }
        }

        internal static Object Clone(Object original, Transform parent, bool placed, Vector3 position, Quaternion rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = Core.GameObjectOf(original);
            if ((object)source == null)
            {
                // A ScriptableObject or another plain object: a copy of its fields.
                Object copy = original.ShallowCopy();
                copy.name = original.name + "(Clone)";
                return copy;
            }

            Dictionary<Object, Object> map = new Dictionary<Object, Object>(new ByReference());
            List<Component> originals = new List<Component>();
            GameObject root;
            Core.suspended++;
            try
            {
                root = CopyObject(source, map, originals);
                foreach (Component c in originals) CopyFields(c, (Component)map[c], map);
                root.name = source.name + "(Clone)";
                Transform t = root.transform;
                if ((object)parent != null)
                {
                    t._parent = parent;
                    parent.children.Add(t);
                }
                if (placed)
                {
                    t.position = position;
                    t.rotation = rotation;
                }
                else if ((object)parent == null)
                {
                    t.position = source.transform.position;
                    t.rotation = source.transform.rotation;
                }
            }
            finally
            {
                Core.suspended--;
            }
            Core.RefreshTree(root);
            return map[original];
        }

        // The GameObject, its Transform and components (fresh, constructed) and its children, without waking anything.
        private static GameObject CopyObject(GameObject source, Dictionary<Object, Object> map, List<Component> originals)
        {
            GameObject copy = new GameObject(source.name);
            copy.tag = source.tag;
            copy.layer = source.layer;
            copy.hideFlags = source.hideFlags;
            copy._activeSelf = source._activeSelf;
            map[source] = copy;

            Transform st = source.transform;
            if (st.GetType() != typeof(Transform)) copy.Attach((Component)Activator.CreateInstance(st.GetType(), true));
            Transform ct = copy.transform;
            ct._localPosition = st._localPosition;
            ct._localRotation = st._localRotation;
            ct._localScale = st._localScale;
            map[st] = ct;
            originals.Add(st);

            foreach (Component c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.Attach(cc);
                map[c] = cc;
                originals.Add(c);
            }

            foreach (Transform child in st.children)
            {
                GameObject cg = CopyObject(child.gameObject, map, originals);
                cg.transform._parent = ct;
                ct.children.Add(cg.transform);
            }
            return copy;
        }

        // The engine's own bases keep their state apart: everything declared below them is copied.
        private static bool IsEngineBase(Type t)
        {
            return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(Transform);
        }

        private static void CopyFields(Component source, Component copy, Dictionary<Object, Object> map)
        {
            Behaviour sb = source as Behaviour;
            if (sb != null) ((Behaviour)copy)._enabled = sb._enabled;
            copy.hideFlags = source.hideFlags;
            for (Type t = source.GetType(); t != null && !IsEngineBase(t); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    // C# events and delegates are not copied: the copy keeps what its constructor gave.
                    if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    // Every instance field declared below the engine bases is copied, including
                    // private, [NonSerialized] and Dictionary fields. Unity's Instantiate copies
                    // only serialized fields.
                    f.SetValue(copy, Remap(f.GetValue(source), map));
                }
            }
        }

        // References into the copied hierarchy point at the copies; arrays, Lists and Dictionaries are new containers.
        private static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value == null) return null;
            Object o = value as Object;
            if ((object)o != null)
            {
                Object mapped;
                return map.TryGetValue(o, out mapped) ? mapped : o;
            }
            Array array = value as Array;
            if (array != null)
            {
                Array copy = (Array)array.Clone();
                if (array.Rank == 1 && !array.GetType().GetElementType().IsValueType)
                    for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(copy.GetValue(i), map), i);
                return copy;
            }
            Type type = value.GetType();
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList copy = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value) copy.Add(Remap(item, map));
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                IDictionary copy = (IDictionary)Activator.CreateInstance(type);
                foreach (DictionaryEntry e in (IDictionary)value) copy[e.Key] = Remap(e.Value, map);
                return copy;
            }
            // Any other value, including an instance of a [Serializable] plain class, is shared
            // with the original here, whereas Unity gives the clone its own copy of it.
            return value;
        }
    }
}
