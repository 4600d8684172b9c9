// Stand-in for the Unity engine (UnityEngine): attributes and enums
using System;

namespace UnityEngine
{
    // Marks a private field that the editor saves.
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    public enum KeyCode
    {
        Space = 32,
        A = 97,
        R = 114,
    }

    public enum WrapMode
    {
        Loop = 2,
    }
}
