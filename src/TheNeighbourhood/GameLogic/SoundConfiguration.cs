/*
 * Serializable sound settings: a clip, a mixer group, a volume and a priority, which default to 1
 * and 128 as a new Unity AudioSource does.
 */
using System;
using UnityEngine;
using UnityEngine.Audio;

namespace TheNeighbourhood.GameLogic
{
    [Serializable]
    public class SoundConfiguration
    {
        public AudioClip clip;
        public AudioMixerGroup mixerGroup;
        public float volume = 1f;
        public int priority = 128;
    }
}
