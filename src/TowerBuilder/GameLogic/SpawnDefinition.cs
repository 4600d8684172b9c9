/*
 * A serializable set of prefabs together with a container Transform, editable in Unity's
 * inspector.
 */
namespace TowerBuilder.GameLogic
{
    using System;
    using UnityEngine;

    [Serializable]
    public class SpawnDefinition
    {
        public Transform container;
        public Transform[] prefabs;
    }
}
