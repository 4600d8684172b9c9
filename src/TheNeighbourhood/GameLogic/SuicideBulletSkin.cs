/*
 * A serializable pair of a character name and a GameObject, so a list of them can be edited in
 * Unity's inspector.
 */
using System;
using UnityEngine;

namespace TheNeighbourhood.GameLogic
{
    [Serializable]
    public struct SuicideBulletSkin
    {
        public string characterName;
        public GameObject skin;
    }
}
