/*
 * Destroys, through its BulletCtrl, any object tagged Bullet that collides with the shield.
 */
using SOLLETRO;
using UnityEngine;

namespace TheNeighbourhood.GameLogic
{
	public class ShieldCtrl : GameBehaviour 
	{
		private void OnCollisionEnter2D(Collision2D collision)
		{
			if(collision.gameObject.tag == "Bullet")
			{
				BulletCtrl ctrl = collision.gameObject.GetComponent<BulletCtrl>();
				ctrl.Destroy();
			}
		}

	}
}
