// Stand-in for the Unity engine (UnityEngine): animation holders (Animator, Animation, clips, curves); they keep what the game sets and animate nothing
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object { }

    // Keeps the parameters that the game sets; a trigger is kept as true.
    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController;
        public readonly Dictionary<string, object> parameters = new Dictionary<string, object>();

        /// <summary>
        /// Any name is stored here, whereas Unity's Animator ignores a parameter its controller
        /// does not define and logs a warning.
        /// </summary>
        public void SetBool(string name, bool value) { parameters[name] = value; }
        public void SetFloat(string name, float value) { parameters[name] = value; }
        public void SetInteger(string name, int value) { parameters[name] = value; }
        public void SetTrigger(string name) { parameters[name] = true; }

        public bool GetBool(string name) { object v; return parameters.TryGetValue(name, out v) && v is bool && (bool)v; }
    }

    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent;
        }
    }

    public class AnimationCurve
    {
        /// <summary>
        /// keys is a plain field here, so changing an element changes the curve itself; Unity's
        /// keys property returns a copy.
        /// </summary>
        public Keyframe[] keys = new Keyframe[0];
    }

    public class AnimationClip : Object
    {
        public bool legacy;
        public WrapMode wrapMode;
        public readonly Dictionary<string, AnimationCurve> curves = new Dictionary<string, AnimationCurve>();

        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
        {
            curves[relativePath + "/" + type.Name + "/" + propertyName] = curve;
        }
    }

    // Legacy animation: keeps its clips and the name last played.
    public class Animation : Behaviour
    {
        public readonly Dictionary<string, AnimationClip> clips = new Dictionary<string, AnimationClip>();
        public string playing;

        public void AddClip(AnimationClip clip, string newName) { clips[newName] = clip; }

        public bool Play(string animation)
        {
            if (!clips.ContainsKey(animation)) return false;
            playing = animation;
            return true;
        }
    }
}
