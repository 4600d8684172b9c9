/*
 * Holds the two editor-assigned endpoints of a trampoline's path, exposed as the Points array from
 * wake. In the editor it draws both points, the line between them and a trampoline icon at the
 * midpoint.
 */
using SOLLETRO;
using UnityEngine;

namespace TheNeighbourhood.GameLogic
{
    public class TrampolineConfigurator : GameBehaviour
    {
		#region Exposed fields
		[SerializeField] private Transform _pointA;
		[SerializeField] private Transform _pointB;
		#endregion
		
		#region Properties
		public Transform[] Points { get; private set; }
		#endregion

		#region Update Flow
		public override void VAwake()
		{
			base.VAwake();

			// Points exists only after wake, so a TrampolineCtrl must not read it earlier.
			Points = new[]{_pointA, _pointB};
		}
		#endregion

		#region Gizmos
		private void OnDrawGizmos()
		{
			if(_pointA != null && _pointB != null)
			{
				Gizmos.color = Color.yellow;
				Gizmos.DrawCube(_pointA.position, Vector3.one);
				Gizmos.DrawCube(_pointB.position, Vector3.one);
				Gizmos.DrawLine(_pointA.position, _pointB.position);
				Gizmos.DrawIcon(Vector3.Lerp(_pointA.position, _pointB.position, .5f), "trampoline");
			}
		}
		#endregion
    }
}
