/*
 * Exposes the editor-assigned transforms where shields can be placed on a structure.
 */
using SOLLETRO;
using UnityEngine;

namespace TheNeighbourhood.GameLogic
{
    public class ShieldConfigurator : GameBehaviour
    {
		#region Exposed fields
		[SerializeField] private Transform[] _shields;
		#endregion

		#region Properties
		public Transform[] Shields { get { return _shields; } }
		#endregion
    }
}
