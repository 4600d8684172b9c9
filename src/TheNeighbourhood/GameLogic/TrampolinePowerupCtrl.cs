/*
 * Powerup that adds a moving trampoline to the current team's structure. Activation finds a
 * TrampolineConfigurator under that structure, spawns the trampoline with that configuration and
 * registers it; without a configurator nothing is spawned. VDeactivate destroys the trampoline if
 * one was made.
 */
using TheNeighbourhood.GameModel;
using SOLLETRO;
namespace TheNeighbourhood.GameLogic
{
    using UnityEngine;

    public class TrampolinePowerupCtrl : AbstractPowerupCtrl
    {
		#region Exposed fields
		[SerializeField] private TrampolineCtrl _trampolinePrefab;
		#endregion
		
		#region Fields
		TrampolineCtrl _trampoline;
		#endregion
        #region Methods
        public override void Activate(TeamCtrl teamCtrl)
        {
            var config = teamCtrl.StructureCtrl.gameObject.GetComponentInChildren<TrampolineConfigurator>();
            if (config != null)
            {
                CreateTrampoline(config);
            }
        }

        // Create => :START
        private void CreateTrampoline(TrampolineConfigurator config)
        {
            _trampoline = Instantiate(_trampolinePrefab);
            // The configuration is assigned before registration because the trampoline reads it in
            // VAwake.
            _trampoline.Config = config;
            GameManager.instance.RegisterBehaviour(_trampoline.gameObject, true, true, true);
        }
        // Create => END

        public override void VDeactivate()
        {
            base.VDeactivate();

            if(_trampoline != null)
            {
                _trampoline.VDestroyBehaviour();
            }
        }
        
        #endregion
    }
}
