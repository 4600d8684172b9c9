/*
 * When boosted, the weapon fires its normal shot at once and schedules a second, newly created
 * bullet to launch 0.575 seconds later.
 */
using TheNeighbourhood.GameLogic;
using SOLLETRO;
using TheNeighbourhood.GameModel;
using SOLLETRO.Utils;

namespace TheNeighbourhood.GameLogic {
	public class BabzookaCtrl : WeaponCtrl {
		/// <summary>
		/// Only swaps the boost particles; unlike the base, it does not call Boost on the loaded
		/// bullet.
		/// </summary>
		protected override void ToggleBoost(bool boost) {
			DestroyBoostParticles();
			if (boost) {
				CreateBoostParticles();
			}
		}

		public override BulletCtrl Fire() {
			if (_model.Boosted) {
				// The delayed bullet is fired with whatever aim velocity is stored when the delay
				// ends, and is marked current.
				TimerUtil.instance.CreateDelay(0.575f, () => {
					BulletCtrl ctrl = RegisterAndGetBullet();
					PlaceBullet(ctrl);
					FireBullet(ctrl);
					ctrl.IsCurrent = true;
					ctrl.Model.Launch();
				});
			}
			return base.Fire();
		}
	}
}
