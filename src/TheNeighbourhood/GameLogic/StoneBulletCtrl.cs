/*
 * Bullet whose boost also sets body mass to 6.5 and quadruples hit points.
 */
using TheNeighbourhood.GameModel;

namespace TheNeighbourhood.GameLogic
{
    public class StoneBulletCtrl : BulletCtrl
    {
        public override void Boost()
		{
			base.Boost();
			Body.mass = 6.5f;
			_model.HitPoints *= 4;
		}
    }
}
