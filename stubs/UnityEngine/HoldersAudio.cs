// Stand-in for the Unity engine (UnityEngine, UnityEngine.Audio): audio holders; they keep what the game sets and play nothing
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        // Seconds; an asset's, set by whoever makes the clip.
        public float length { get; set; }
    }

    // isPlaying is true from Play until Stop or Pause.
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public int priority = 128;
        public AudioMixerGroup outputAudioMixerGroup;

        public bool isPlaying { get; private set; }

        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
        public void Pause() { isPlaying = false; }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }

    // Keeps the exposed parameters that the game sets.
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> _values = new Dictionary<string, float>();

        public bool SetFloat(string name, float value)
        {
            _values[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value)
        {
            return _values.TryGetValue(name, out value);
        }
    }
}
