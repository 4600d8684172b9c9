/*
 * Weapon boost powerup: Activate does nothing. Each VActive call counts the duration down and
 * marks the current player's current character's weapon as boosted. VDeactivate clears the boost
 * on the weapon marked last.
 */
namespace TheNeighbourhood.GameLogic
{
    using TheNeighbourhood.GameModel;
    using UnityEngine;

    public class WeaponBoostPowerupCtrl : AbstractPowerupCtrl
    {
		#region Fields
		private Weapon _boostedWeapon;
		#endregion

        #region Methods
        public override void Activate(TeamCtrl teamCtrl)
        {
        }

        public override void VDeactivate()
        {
            base.VDeactivate();

            _boostedWeapon.Boosted = false;
        }

        public override void VActive()
        {
            base.VActive();

            // The weapon is looked up again on every call, so the boost follows whichever
            // character is current.
            _boostedWeapon = RoundCtrl.CurrentPlayerCtrl.Model.CurrentCharacter.Weapon;
            _boostedWeapon.Boosted = true;
        }
        #endregion
    }
}
