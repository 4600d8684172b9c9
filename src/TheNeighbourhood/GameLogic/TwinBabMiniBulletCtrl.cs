/*
 * Mini bullet whose collider enabling and orientation steps are overridden to do nothing.
 */
using UnityEngine;

namespace TheNeighbourhood.GameLogic
{
    public class TwinBabMiniBulletCtrl : BulletCtrl
    {
        public override void EnableColliders()
        {
            
        }

        protected override void OrientateBullet()
		{
			
		}
    }
}
