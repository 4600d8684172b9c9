/*
 * Sets up a structure that belongs to no team: it activates the powerups held by its child spawn
 * points, then runs the shared structure setup with a new NeutralStructure model. GetWaitingTimer
 * returns zero unless a subclass overrides it.
 */
using System.Diagnostics;
using TheNeighbourhood.GameModel;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace TheNeighbourhood.GameLogic
{
    public class NeutralStructureCtrl : StructureCtrl
    {
        public virtual void Setup()
        {
            SetupStructure(new NeutralStructure());
        }

        public virtual float GetWaitingTimer()
        {
            return 0;
        }

        protected void SetupStructure(NeutralStructure model)
        {
            GeneratePowerups();
            base.SetupStructure(model);
        }

        private void GeneratePowerups()
        {
            // Spawn points that return no powerup are skipped.
            PowerupSpawnPoint[] powerupSpawnPoints = GetComponentsInChildren<PowerupSpawnPoint>();

            foreach (var powerupSpawnPoint in powerupSpawnPoints)
            {
                AbstractPowerupCtrl powerupCtrl = powerupSpawnPoint.GetPowerup();
                if (powerupCtrl != null)
                    powerupCtrl.VSetup();
            }
        }
    }
}
