// Stand-in for the Unity engine (UnityEngine.SceneManagement, UnityEngine.Events): scenes replaced by name, sceneLoaded.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive,
    }

    public struct Scene
    {
        private readonly string _name;

        internal Scene(string name) { _name = name; }

        public string name { get { return _name ?? ""; } }
    }

    // A load happens at the start of the next frame (Engine.Frame): it destroys what isn't kept by DontDestroyOnLoad
    // (assets stay), names the active scene, completes its AsyncOperation and raises sceneLoaded, where a host builds
    // that scene's content.
    public static class SceneManager
    {
        private static Scene _active = new Scene("");
        private static readonly List<KeyValuePair<string, AsyncOperation>> pending = new List<KeyValuePair<string, AsyncOperation>>();

        public static event UnityEngine.Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene()
        {
            return _active;
        }

        public static void LoadScene(string sceneName)
        {
            LoadSceneAsync(sceneName);
        }

        /// <summary>
        /// Any name is queued and loaded here, whereas Unity refuses, with an error, a scene that
        /// is missing from the build settings.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            AsyncOperation op = new AsyncOperation();
            pending.Add(new KeyValuePair<string, AsyncOperation>(sceneName, op));
            return op;
        }

        internal static void RunPendingLoads()
        {
            while (pending.Count > 0)
            {
                KeyValuePair<string, AsyncOperation> load = pending[0];
                pending.RemoveAt(0);
                foreach (GameObject go in new List<GameObject>(Core.objects))
                    if (!go.destroyed && (object)go.transform._parent == null && !go.kept && !go.IsAsset)
                        Core.DestroyNow(go);
                _active = new Scene(load.Key);
                load.Value.isDone = true;
                UnityEngine.Events.UnityAction<Scene, LoadSceneMode> handler = sceneLoaded;
                if (handler != null)
                {
                    try
                    {
                        handler(_active, LoadSceneMode.Single);
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }

        internal static void Reset()
        {
            pending.Clear();
            _active = new Scene("");
            sceneLoaded = null;
        }
    }
}
