/*
 * Powerup that protects the current team's structure. Activation looks for a ShieldConfigurator
 * under that structure and does nothing without one; otherwise it spawns up to
 * PowerupsMeta.AmountOfShield shields on the configurator's slot transforms. VDeactivate destroys
 * every shield it created.
 */
using UnityEngine;
using TheNeighbourhood.GameModel;
using SOLLETRO;
using SOLLETRO.Utils;

namespace TheNeighbourhood.GameLogic
{
    public class ShieldPowerupCtrl : AbstractPowerupCtrl
    {
		#region Exposed fields
		[SerializeField] private ShieldCtrl _shieldPrefab;
		#endregion
		
		#region Fields
		private ShieldCtrl[] _shields;
		#endregion

        #region Methods
        public override void Activate(TeamCtrl teamCtrl)
        {
            ShieldConfigurator configurator = teamCtrl.StructureCtrl.gameObject.GetComponentInChildren<ShieldConfigurator>();
            if (configurator != null)
            {
                CreateShields(configurator);
            }
        }

        // Create => :START
        private void CreateShields(ShieldConfigurator configurator)
        {
            Transform[] possibilities = configurator.Shields;
            ArrayUtils.ShuffleArray(ref possibilities);
            // The smaller of the slot count and the configured amount, for example 5 slots with an
            // amount of 3 give 3 shields.
            int limit = configurator.Shields.Length > PowerupsMeta.AmountOfShield ? PowerupsMeta.AmountOfShield : configurator.Shields.Length;
            _shields = new ShieldCtrl[limit];
            for (int i = 0; i < limit; i++)
            {
                _shields[i] = CreateShieldAt(configurator.Shields[i]);
            }
        }

        private ShieldCtrl CreateShieldAt(Transform transform)
        {
            ShieldCtrl shield = Instantiate(_shieldPrefab);
            // Each shield is parented to its slot, sits at its origin and copies its rotation, so
            // it follows the structure.
            shield.transform.parent = transform;
            shield.transform.localPosition = Vector3.zero;
            shield.transform.rotation = transform.rotation;
            GameManager.instance.RegisterBehaviour(shield, true, true);
            return shield;
        }
        // Create => END

        public override void VDeactivate()
        {
            base.VDeactivate();

            // Stays null when activation found no configurator.
            if (_shields != null)
            {
                foreach (ShieldCtrl ctrl in _shields)
                {
                    ctrl.VDestroyBehaviour();
                }
            }
        }
        
        #endregion
    }
}
