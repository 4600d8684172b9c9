/*
 * Piercing bullet that spends a life budget on each structure material it passes through, ignores
 * trampolines and stops on ground or dynamic objects.
 */
using SOLLETRO;
using TheNeighbourhood.GameModel;
using UnityEngine;

namespace TheNeighbourhood.GameLogic
{
    public class SniperBulletCtrl : BulletCtrl
    {
        [SerializeField]
        private int _life;
        protected override bool OnCollisionEnter2D(Collision2D collision)
        {
            // Trampoline contacts are ignored entirely, without even the base handling.
            if (collision.gameObject.tag != "Trampoline") {
                if (base.OnCollisionEnter2D(collision)) {
                    return true;
                }
                if (collision.gameObject.tag == "Ground" || collision.gameObject.tag == "Dynamic")
                {
                    _model.Destroy();
                }
                else
                {
                    VResetTransform();

                    StructureMaterialCtrl material = collision.transform.GetComponent<StructureMaterialCtrl>();
                    if (material != null)
                    {
                        // The full remaining life is dealt as damage before the material's hit
                        // points are subtracted: life 10 against 4 hit points deals 10 and leaves
                        // 6. The bullet goes on only if its life stays above zero and the material
                        // ended up destroyed.
                        int life = _life;
                        if (material.Model.HitPoints > 0)
                        {
                            _life -= material.Model.HitPoints;
                        }
                        material.Model.TakeDamages(life);
                        if (_life <= 0 || material.Model.State != StructureMaterialState.Destroyed)
                        {
                            _model.Destroy();
                        }
                    }

                    if (collision.transform.GetComponent<BasePowerupCtrl>() != null)
                    {
                        collision.transform.GetComponent<BasePowerupCtrl>().ActivePowerup(gameObject);
                    }

                    var bullet = collision.gameObject.GetComponent<BulletCtrl>();
                    if (bullet != null && bullet.Model.HitPoints > 0)
                    {
                        bullet.Destroy();
                    }
                }
                return false;
            }
            return false;
        }
		public override void Boost()
		{
			base.Boost();
			// Doubling happens after the base boost, so a boosted shot carries twice the life
			// budget.
			_life *= 2;
		}
		/// <summary>
		/// Empty override, so no bounce behaviour runs for this bullet.
		/// </summary>
		protected override void VOnBounce()
		{
		}
    }
}
