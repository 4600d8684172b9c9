/*
 * Fire plays an extra sound clip on the effects mixer group, then runs the base fire behaviour.
 */
using UnityEngine;
using SOLLETRO;
using TheNeighbourhood.GameModel;

namespace TheNeighbourhood.GameLogic {
	public class BouncingGrenadeCtrl : WeaponCtrl {
		[SerializeField]
		private AudioClip _additionnaleFireClip;

		public override BulletCtrl Fire() {
			SoundManager.CreateSound(_additionnaleFireClip, TNBH.EffectsMixerGroup);
			return base.Fire();
		}
	}
}
