/*
 * Stone structure piece that arms itself once it has moved more than 8 units vertically from where
 * it woke. Ten seconds after arming, its model takes maximum damage. While armed, it destroys
 * bullets that hit it and crushes any non-invulnerable structure piece that has a rigidbody, then
 * restores its own pre-impact motion so it keeps falling.
 */
using UnityEngine;
using SOLLETRO.Utils;
using SOLLETRO;

namespace TheNeighbourhood.GameLogic
{
	public class HugeStoneMaterialCtrl : StructureMaterialCtrl 
	{
		private Delay _delay;
		private float _yPos;
		private bool _active;

		public override void VAwake()
		{
			base.VAwake();
			_yPos = transform.position.y;
			_active = false;
		}

		public override void VUpdate()
		{
			base.VUpdate();

			if(!_active)
			{
				// Checked only until armed; after that neither the height nor the timer is touched
				// again.
				if(Mathf.Abs(transform.position.y - _yPos) > 8)
				{
					_active = true;
					_delay = TimerUtil.instance.CreateDelay(10,() => {
						// int.MaxValue damage is used to make sure the model is destroyed.
						_model.TakeDamages(int.MaxValue);
					});
				} 
			}
		}

		
		protected override void OnCollisionEnter2D(Collision2D collision)
		{
			base.OnCollisionEnter2D(collision);

			BulletCtrl bullet = collision.gameObject.GetComponent<BulletCtrl>();

			if(_active && bullet != null)
			{
				bullet.Destroy();
			}
			else if(_active)
			{
				var structure = collision.gameObject.GetComponent<StructureMaterialCtrl>();

				if(structure != null)
				{
					var rb = structure.GetComponent<Rigidbody2D>();
					if(rb != null && !structure.Model.IsInvulnerable)
					{
						structure.DestroyMaterial();
						// Restoring last step's velocity and position cancels the bounce off the
						// crushed piece.
						VResetTransform();
					}
				}
			}
		}
	}
}
