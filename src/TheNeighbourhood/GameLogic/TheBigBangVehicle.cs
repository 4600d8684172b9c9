/*
 * Keeps the vehicle near its spawn x and eases it each frame towards a clamped target x;
 * DestroyVehicle removes it.
 */
using UnityEngine;
using SOLLETRO;

namespace TheNeighbourhood.GameLogic {
	public class TheBigBangVehicle : GameBehaviour {

		[SerializeField]
		private float _minX;
		[SerializeField]
		private float _maxX;

		private float _target;
		private float _x;

		public float Target {
			get {
				return _target;
			}
			set {
				// The target stays within [_minX, _maxX] of the spawn x, then within 4.5 of the
				// current x: spawn 0, range ±10, current 2 and value 20 give 10, then 6.5.
				_target = Mathf.Clamp(value, _x + _minX, _x + _maxX);
				_target = Mathf.Clamp(_target, transform.position.x - 4.5f, transform.position.x + 4.5f);
			}
		}

		public override void VAwake() {
			base.VAwake();
			_x = transform.position.x;
			Target = _x;
		}

		public void DestroyVehicle() {
			VDestroyBehaviour();
		}

		public override void VUpdate() {
			base.VUpdate();
			// Ajout d'une interpolation pour rendre la transition plus smooth
			Vector3 origin = transform.position;
			Vector3 target = new Vector3(Target, transform.position.y);
			// Closes a deltaTime*2 fraction of the remaining gap each frame, so the vehicle slows
			// as it nears the target.
			transform.position = Vector3.Lerp(origin, target, Time.deltaTime * 2);
		}
	}
}
