// Stand-in for the Unity engine (UnityEngine): the player loop (messages, coroutines, delayed destroys) and the host's entry (Engine).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    // The host's entry: one call a frame, a reset between tests, assets, collisions and triggers.
    public static class Engine
    {
        // One frame: time, pending scene loads, Start, FixedUpdate, Update, coroutines, LateUpdate, due delayed destroys.
        public static void Frame(float deltaTime)
        {
            Time.unscaledDeltaTime = deltaTime;
            // Unity caps deltaTime at Time.maximumDeltaTime; in this stub the host's value passes
            // through uncapped and is only scaled by timeScale.
            Time.deltaTime = deltaTime * Time.timeScale;
            Time.time += Time.deltaTime;
            Time.unscaledTime += deltaTime;
            Time.frameCount++;

            SceneManager.RunPendingLoads();
            Core.RunStarts();
            // Unity calls FixedUpdate zero or more times a frame, one call for each fixedDeltaTime
            // step that game time covers; in this stub it runs exactly once per frame, and the
            // loop never reads fixedDeltaTime.
            Core.Broadcast("FixedUpdate");
            Core.Broadcast("Update");
            Core.ResumeCoroutines();
            Core.Broadcast("LateUpdate");
            Core.RunDueDestroys();
        }

        // Destroys every scene and DontDestroyOnLoad object, forgets what Resources knows and the pending work:
        // the next test starts from a fresh scene. Assets that a host made stay valid.
        public static void Reset()
        {
            // A few passes, as an OnDestroy may make new objects (a lazily made singleton).
            for (int pass = 0; pass < 3; pass++)
                foreach (GameObject go in new List<GameObject>(Core.objects))
                    if (!go.destroyed && !go.IsAsset && (object)go.transform._parent == null) Core.DestroyNow(go);
            Core.objects.RemoveAll(go => go.destroyed);
            Core.behaviours.RemoveAll(b => b.destroyed);
            Core.coroutines.Clear();
            Core.delayed.Clear();
            Resources.Clear();
            SceneManager.Reset();
            Time.Reset();
        }

        // Marks a GameObject (or a component's GameObject) as an asset: a prefab living outside the scene,
        // not found, not updated, not woken, not destroyed by scene loads. Its children are assets too.
        public static void MakeAsset(Object asset)
        {
            GameObject go = Core.GameObjectOf(asset);
            if ((object)go == null) return;
            go.asset = true;
            Core.RefreshTree(go);
        }

        // Delivers a message (OnCollisionEnter2D, OnTriggerExit2D...) to every MonoBehaviour of the object.
        public static void Send(GameObject target, string message, object argument)
        {
            Core.Send(target, message, argument);
        }

        // A collision between a and b: each side gets OnCollisionEnter2D about the other (on the collider's object,
        // and on its rigidbody's object if that is another one). The relative velocity is a's minus b's unless given.
        public static void Collide(Collider2D a, Collider2D b)
        {
            Collide(a, b, Velocity(a) - Velocity(b));
        }

        public static void Collide(Collider2D a, Collider2D b, Vector2 relativeVelocity)
        {
            Vector2 ca = Physics2D.CenterOf(a), cb = Physics2D.CenterOf(b);
            Vector2 point = (ca + cb) / 2f;
            Vector2 normal = (ca - cb).normalized;
            SendToCollider(a, "OnCollisionEnter2D", new Collision2D(b, a, relativeVelocity, point, normal));
            SendToCollider(b, "OnCollisionEnter2D", new Collision2D(a, b, -relativeVelocity, point, -normal));
        }

        // a and b start overlapping (one at least a trigger): each side gets OnTriggerEnter2D with the other collider.
        public static void TriggerEnter(Collider2D a, Collider2D b)
        {
            SendToCollider(a, "OnTriggerEnter2D", b);
            SendToCollider(b, "OnTriggerEnter2D", a);
        }

        public static void TriggerExit(Collider2D a, Collider2D b)
        {
            SendToCollider(a, "OnTriggerExit2D", b);
            SendToCollider(b, "OnTriggerExit2D", a);
        }

        private static Vector2 Velocity(Collider2D c)
        {
            Rigidbody2D body = c.attachedRigidbody;
            return (object)body != null ? body.velocity : Vector2.zero;
        }

        private static void SendToCollider(Collider2D c, string message, object argument)
        {
            if (c == null) return;
            Core.Send(c.gameObject, message, argument);
            Rigidbody2D body = c.attachedRigidbody;
            if ((object)body != null && (object)body.gameObject != (object)c.gameObject) Core.Send(body.gameObject, message, argument);
        }
    }

    // The engine's state and loop.
    internal static class Core
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<KeyValuePair<Object, float>> delayed = new List<KeyValuePair<Object, float>>();
        internal static int suspended; // while Instantiate builds a copy, nothing wakes

        internal static void Register(GameObject go)
        {
            objects.Add(go);
        }

        internal static GameObject GameObjectOf(Object o)
        {
            GameObject go = o as GameObject;
            if ((object)go != null) return go;
            Component c = o as Component;
            return (object)c != null ? c.gameObject : null;
        }

        // ---- messages ----

        private static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();

        // The most derived method of that name and number of parameters, whatever its access.
        private static MethodInfo FindMessage(Type type, string name, int parameterCount)
        {
            string key = type.AssemblyQualifiedName + ":" + name + ":" + parameterCount;
            MethodInfo found;
            if (methods.TryGetValue(key, out found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == parameterCount) { found = m; break; }
                if (found != null) break;
            }
            methods[key] = found;
            return found;
        }

        // Calls the message if the behaviour has it (a message with an argument may also be declared without it);
        // an exception is logged and the frame goes on.
        internal static void Call(MonoBehaviour b, string name, object argument = null)
        {
            MethodInfo m = null;
            if (argument != null) m = FindMessage(b.GetType(), name, 1);
            if (m == null) m = FindMessage(b.GetType(), name, 0);
            if (m == null) return;
            object[] args = null;
            if (m.GetParameters().Length == 1)
            {
                if (!m.GetParameters()[0].ParameterType.IsInstanceOfType(argument)) return;
                args = new object[] { argument };
            }
            try
            {
                m.Invoke(b, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException, b);
            }
        }

        internal static void Send(GameObject target, string message, object argument)
        {
            if (target == null || !target.activeInHierarchy || target.IsAsset) return;
            foreach (Component c in new List<Component>(target.components))
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null && !mb.destroyed && mb.awoken) Call(mb, message, argument);
            }
        }

        // Brings a behaviour in line with its object: Awake once it is active in the scene, then OnEnable / OnDisable.
        internal static void Refresh(MonoBehaviour b)
        {
            if (suspended > 0 || b.destroyed) return;
            GameObject go = b.gameObject;
            bool active = go.activeInHierarchy && !go.IsAsset;
            if (active && !b.awoken)
            {
                b.awoken = true;
                Call(b, "Awake");
                if (b.destroyed) return;
            }
            bool shouldLive = active && b.awoken && b._enabled && !go.destroyed;
            if (!active) StopCoroutines(b); // an inactive object's coroutines stop; a disabled behaviour's go on
            if (shouldLive != b.live)
            {
                b.live = shouldLive;
                Call(b, shouldLive ? "OnEnable" : "OnDisable");
            }
        }

        internal static void RefreshTree(GameObject go)
        {
            if (suspended > 0 || go.destroyed) return;
            foreach (Component c in new List<Component>(go.components))
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null) Refresh(mb);
            }
            foreach (Transform child in new List<Transform>(go.transform.children))
                RefreshTree(child.gameObject);
        }

        // Start once, before the first Update, on every live behaviour; again while new ones appear.
        internal static void RunStarts()
        {
            bool any = true;
            while (any)
            {
                any = false;
                foreach (MonoBehaviour b in behaviours.ToArray())
                {
                    if (b.destroyed || !b.live || b.started) continue;
                    b.started = true;
                    any = true;
                    Call(b, "Start");
                }
            }
        }

        internal static void Broadcast(string message)
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
                if (!b.destroyed && b.live && b.started) Call(b, message);
        }

        // ---- destroy ----

        internal static void DestroyNow(Object obj)
        {
            if ((object)obj == null || obj.destroyed) return;
            GameObject go = obj as GameObject;
            if ((object)go != null) { DestroyGameObject(go); return; }
            // Unity logs an error when asked to destroy a Transform; this stub ignores the call
            // silently.
            if (obj is Transform) return; // a Transform goes with its GameObject only
            Component c = obj as Component;
            if ((object)c != null) { DestroyComponent(c); return; }
            obj.destroyed = true;
        }

        private static void DestroyGameObject(GameObject go)
        {
            if (go.destroyed) return;
            Transform t = go.transform;
            if ((object)t._parent != null) t._parent.children.Remove(t);
            t._parent = null;
            DestroyTree(go);
        }

        private static void DestroyTree(GameObject go)
        {
            foreach (Component c in new List<Component>(go.components))
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb == null || mb.destroyed) continue;
                if (mb.live) { mb.live = false; Call(mb, "OnDisable"); }
                if (mb.awoken) Call(mb, "OnDestroy");
            }
            go.destroyed = true;
            foreach (Component c in go.components) Forget(c);
            objects.Remove(go);
            foreach (Transform child in new List<Transform>(go.transform.children))
                DestroyTree(child.gameObject);
        }

        private static void DestroyComponent(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null)
            {
                if (mb.live) { mb.live = false; Call(mb, "OnDisable"); }
                if (mb.awoken) Call(mb, "OnDestroy");
            }
            Forget(c);
            c.gameObject.components.Remove(c);
        }

        private static void Forget(Component c)
        {
            c.destroyed = true;
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null)
            {
                mb.live = false;
                behaviours.Remove(mb);
                StopCoroutines(mb);
            }
        }

        internal static void DestroyLater(Object obj, float when)
        {
            if ((object)obj != null) delayed.Add(new KeyValuePair<Object, float>(obj, when));
        }

        internal static void RunDueDestroys()
        {
            foreach (KeyValuePair<Object, float> pair in delayed.ToArray())
            {
                if (pair.Value > Time.time) continue;
                delayed.Remove(pair);
                DestroyNow(pair.Key);
            }
        }

        // ---- find ----

        internal static List<Object> FindAll(Type type, bool firstOnly)
        {
            List<Object> found = new List<Object>();
            foreach (GameObject go in objects.ToArray())
            {
                if (go.destroyed || !go.activeInHierarchy || go.IsAsset) continue;
                if (type.IsInstanceOfType(go)) found.Add(go);
                foreach (Component c in go.components)
                    if (!c.destroyed && type.IsInstanceOfType(c)) found.Add(c);
                if (firstOnly && found.Count > 0) break;
            }
            return found;
        }

        // ---- coroutines ----

        internal static void StartCoroutine(Coroutine c)
        {
            if (Step(c)) coroutines.Add(c);
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine c in coroutines)
                if ((object)c.owner == (object)owner) c.finished = true;
            coroutines.RemoveAll(c => (object)c.owner == (object)owner);
        }

        internal static void ResumeCoroutines()
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.finished) { coroutines.Remove(c); continue; }
                if (!Ready(c)) continue;
                if (!Step(c)) coroutines.Remove(c);
            }
        }

        private static bool Ready(Coroutine c)
        {
            object yielded = c.waitingFor;
            WaitForSeconds w = yielded as WaitForSeconds;
            if (w != null) return Time.time >= c.waitStart + w.seconds;
            AsyncOperation op = yielded as AsyncOperation;
            if (op != null) return op.isDone;
            Coroutine other = yielded as Coroutine;
            if (other != null) return other.finished;
            return true; // null, a number, anything else: the next frame
        }

        // Runs the coroutine to its next yield; false once it is over.
        private static bool Step(Coroutine c)
        {
            while (c.stack.Count > 0)
            {
                IEnumerator top = c.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, c.owner);
                    c.stack.Clear();
                    break;
                }
                if (!moved) { c.stack.Pop(); continue; }
                IEnumerator nested = top.Current as IEnumerator;
                if (nested != null) { c.stack.Push(nested); continue; }
                c.waitingFor = top.Current;
                c.waitStart = Time.time;
                return true;
            }
            c.finished = true;
            return false;
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static int frameCount { get; internal set; }
        public static float fixedDeltaTime = 0.02f;
        public static float timeScale = 1f;

        internal static void Reset()
        {
            deltaTime = 0f;
            unscaledDeltaTime = 0f;
            time = 0f;
            unscaledTime = 0f;
            frameCount = 0;
            fixedDeltaTime = 0.02f;
            timeScale = 1f;
        }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.Out.WriteLine("[log] " + message); }
        /// <summary>
        /// In this stub the context object is dropped; Unity uses it to link the message to that
        /// object in the editor.
        /// </summary>
        public static void Log(object message, Object context) { Log(message); }
        public static void LogWarning(object message) { Console.Out.WriteLine("[warning] " + message); }
        public static void LogWarning(object message, Object context) { LogWarning(message); }
        public static void LogError(object message) { Console.Out.WriteLine("[error] " + message); }
        public static void LogError(object message, Object context) { LogError(message); }
        public static void LogException(Exception exception) { Console.Out.WriteLine("[error] " + exception); }
        public static void LogException(Exception exception, Object context) { LogException(exception); }

        // Draws nothing.
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitingFor;
        internal float waitStart;
        internal bool finished;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }

    /// <summary>
    /// In this stub only None and HideInHierarchy exist; Unity's HideFlags has more members, such
    /// as HideInInspector and DontSave.
    /// </summary>
    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
    }

    public class MissingComponentException : Exception
    {
        public MissingComponentException(string message) : base(message) { }
    }

    // Answers from what a host registered under a path.
    public static class Resources
    {
        private static readonly List<KeyValuePair<string, Object>> assets = new List<KeyValuePair<string, Object>>();

        // Registers an asset under a path ("Characters/Bab"); a GameObject (or a component's) becomes an asset.
        public static void Register(string path, Object asset)
        {
            if (asset is GameObject || asset is Component) Engine.MakeAsset(asset);
            assets.Add(new KeyValuePair<string, Object>(Trim(path), asset));
        }

        internal static void Clear()
        {
            assets.Clear();
        }

        private static string Trim(string path)
        {
            return (path ?? "").Trim('/');
        }

        // The asset itself if it is of that type; for a GameObject asset, its component of that type.
        private static Object As(Object asset, Type type)
        {
            if (asset == null) return null;
            if (type.IsInstanceOfType(asset)) return asset;
            GameObject go = Core.GameObjectOf(asset);
            if ((object)go == null) return null;
            if (type.IsInstanceOfType(go)) return go;
            return go.GetComponent(type);
        }

        public static T Load<T>(string path) where T : Object
        {
            return (T)Load(path, typeof(T));
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static Object Load(string path, Type type)
        {
            path = Trim(path);
            foreach (KeyValuePair<string, Object> pair in assets)
            {
                if (pair.Key != path) continue;
                Object found = As(pair.Value, type);
                if (found != null) return found;
            }
            return null;
        }

        // The assets of that type registered under the path or below it.
        public static T[] LoadAll<T>(string path) where T : Object
        {
            path = Trim(path);
            List<T> list = new List<T>();
            foreach (KeyValuePair<string, Object> pair in assets)
            {
                if (path.Length > 0 && pair.Key != path && !pair.Key.StartsWith(path + "/")) continue;
                Object found = As(pair.Value, typeof(T));
                if (found != null) list.Add((T)found);
            }
            return list.ToArray();
        }
    }
}
