// Stand-in for the Unity engine (UnityEngine): particles, input, web requests and the play mode; holders that keep what the game sets and do nothing
using System.Collections.Generic;

namespace UnityEngine
{
    // isPlaying is true from Play until Stop.
    public class ParticleSystem : Component
    {
        public Color startColor = Color.white;

        public bool isPlaying { get; private set; }

        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
        /// <summary>
        /// Empty body, since this stub emits no particles; Unity's Clear removes the particles
        /// already emitted.
        /// </summary>
        public void Clear() { }
    }

    // The game always runs in play mode here: there is no editor.
    public static class Application
    {
        public static bool isPlaying { get { return true; } }
    }

    // Nothing is ever pressed; the mouse stays at the origin.
    public static class Input
    {
        public static Vector3 mousePosition { get { return Vector3.zero; } }

        public static bool GetKeyDown(KeyCode key) { return false; }
        public static bool GetMouseButton(int button) { return false; }
        public static bool GetMouseButtonDown(int button) { return false; }
        public static bool GetMouseButtonUp(int button) { return false; }
    }

    // Sends nothing: keeps its url, body and headers, and is done at once with an empty answer.
    // Each request made is also kept in the static list made, so that a host can see what was handed to it.
    public class WWW
    {
        public static readonly List<WWW> made = new List<WWW>();

        public readonly string url;
        public readonly byte[] postData;
        public readonly Dictionary<string, string> headers;

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            this.postData = postData;
            this.headers = headers;
            made.Add(this);
        }

        public bool isDone { get { return true; } }
        public string error { get { return null; } }
        public string text { get { return ""; } }
    }
}
