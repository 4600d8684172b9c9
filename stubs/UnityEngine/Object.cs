// Stand-in for the Unity engine (UnityEngine): Object, the base of every engine object (name, destroyed-equals-null, Instantiate, Destroy, Find).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        private string _name = "";

        public HideFlags hideFlags;

        public string name
        {
            get
            {
                Component c = this as Component;
                if (c != null && (object)c.gameObject != null) return c.gameObject.name;
                return _name;
            }
            set
            {
                Component c = this as Component;
                if (c != null && (object)c.gameObject != null) c.gameObject.name = value;
                else _name = value;
            }
        }

        // A destroyed object equals null, as the game's null checks expect.
        private static bool IsNull(Object o)
        {
            return (object)o == null || o.destroyed;
        }

        public static bool operator ==(Object x, Object y)
        {
            bool xn = IsNull(x), yn = IsNull(y);
            if (xn || yn) return xn && yn;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        public static implicit operator bool(Object o)
        {
            return !IsNull(o);
        }

        public override bool Equals(object other)
        {
            if (other == null) return destroyed;
            Object o = other as Object;
            return o != null && this == o;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        internal Object ShallowCopy()
        {
            Object copy = (Object)MemberwiseClone();
            copy.destroyed = false;
            return copy;
        }

        // ---- Instantiate ----

        public static Object Instantiate(Object original)
        {
            return Cloner.Clone(original, null, false, Vector3.zero, Quaternion.identity);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Cloner.Clone(original, null, true, position, rotation);
        }

        public static Object Instantiate(Object original, Transform parent)
        {
            return Cloner.Clone(original, parent, false, Vector3.zero, Quaternion.identity);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
        {
            return Cloner.Clone(original, parent, true, position, rotation);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Instantiate((Object)original);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Instantiate((Object)original, position, rotation);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Instantiate((Object)original, parent);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)Instantiate((Object)original, position, rotation, parent);
        }

        // ---- Destroy ----

        public static void Destroy(Object obj)
        {
            // The object is destroyed at once, unlike Unity, which puts destruction off to the end
            // of the current frame. In Unity, the object still answers lookups and is not null
            // until then.
            Core.DestroyNow(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            Core.DestroyNow(obj);
        }

        // Destroyed after t seconds of game time (at the end of the frame where it falls due).
        public static void Destroy(Object obj, float t)
        {
            // A delay of zero or less destroys the object at once here, while Unity still waits
            // for the end of the frame.
            if (t <= 0f) Core.DestroyNow(obj);
            else Core.DestroyLater(obj, Time.time + t);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = Core.GameObjectOf(target);
            if ((object)go != null) go.transform.root.gameObject.kept = true;
        }

        // ---- Find: live, active objects of the scene (and the DontDestroyOnLoad ones), never assets ----

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }

        public static Object FindObjectOfType(Type type)
        {
            List<Object> found = Core.FindAll(type, true);
            return found.Count > 0 ? found[0] : null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return Core.FindAll(typeof(T), false).ConvertAll(o => (T)o).ToArray();
        }

        // The array's element type is the asked type, as the game casts it with `as T[]`.
        public static Object[] FindObjectsOfType(Type type)
        {
            List<Object> found = Core.FindAll(type, false);
            Array array = Array.CreateInstance(type, found.Count);
            for (int i = 0; i < found.Count; i++) array.SetValue(found[i], i);
            return (Object[])array;
        }
    }
}
