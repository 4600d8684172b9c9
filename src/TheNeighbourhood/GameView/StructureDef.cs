/*
 * A serializable pairing of a structure name with its Sprite, editable in Unity's inspector.
 */
using System;
using UnityEngine;

namespace TheNeighbourhood.GameView
{
	[Serializable]
	public class StructureDef
	{
		public string name;
		public Sprite sprite;
	}
}
