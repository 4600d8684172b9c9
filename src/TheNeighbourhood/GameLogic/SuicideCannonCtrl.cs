/*
 * After each reload, hands the Character to the loaded bullet, which must be a
 * SuicideCannonBulletCtrl or the cast throws.
 */
using UnityEngine;
using TheNeighbourhood.GameModel;
using SOLLETRO;

namespace TheNeighbourhood.GameLogic {
	public class SuicideCannonCtrl : WeaponCtrl {

		public Character Character { get; set; }

		public override void Reload() {
			base.Reload();
			if (_bulletCtrl != null) {
				SuicideCannonBulletCtrl bullet = (SuicideCannonBulletCtrl)_bulletCtrl;
				bullet.Character = Character;
			}
		}
	}
}
