/*
 * A serializable key–prefab pair; Unity can store a list of these where it cannot serialize a
 * Dictionary.
 */
using System;
using UnityEngine;

namespace TheNeighbourhood.GameView
{
	[Serializable]
	public class StringPrefabPair
	{
		public string key;
		public Transform prefab;
	}
}
