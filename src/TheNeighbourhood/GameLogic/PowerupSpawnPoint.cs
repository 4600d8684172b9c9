/*
 * Builds a powerup at this spawn point. A shared base prefab is created under the spawn point, a
 * random powerup from the serialized list is nested inside it, and the base copies the powerup's
 * danger flag. The base is then registered with the game manager. Callers get the inner powerup
 * rather than the base.
 */
using UnityEngine;
using SOLLETRO;

namespace TheNeighbourhood.GameLogic {
    public class PowerupSpawnPoint : SpawnPoint {

        [SerializeField]
        public AbstractPowerupCtrl[] _availablePowerups;

        public PowerupSpawnPoint() {
        }

        public AbstractPowerupCtrl GetPowerup() {
            if (_availablePowerups.Length == 0) {
                SOLLETROLogger.Error("There is no available character for this spawn point.", this);
                // Returns null when the list is empty, so callers must handle a null result.
                return null;
            }

            // First, instantiate the base prefab to the spawn point
            BasePowerupCtrl basePrefab = Instantiate(PowerupsMeta.BasePrefab);
            basePrefab.transform.parent = transform;
            // Negating the anchor's local position moves the base so that its anchor, not its
            // pivot, sits on the spawn point. For example, an anchor at (0,1,0) places the base at
            // (0,-1,0).
            basePrefab.transform.localPosition = -1 * basePrefab.Anchor.localPosition;

            // Create a prefab 
            AbstractPowerupCtrl powerupPrefab = Instantiate(
                _availablePowerups[
                UnityEngine.Random.Range(0, _availablePowerups.Length)]);
            powerupPrefab.transform.parent = basePrefab.transform;
            powerupPrefab.transform.localPosition = Vector3.zero;

            // Tell to the base wheter those informations are dangerous or not
            basePrefab.IsDangerous = powerupPrefab.IsDangerous;

            SOLLETRO.GameManager.instance.RegisterBehaviour(
                basePrefab.gameObject, true, true, true);

            return powerupPrefab;
        }

        protected override void VHighlight(UnityEngine.Color baseColor, UnityEngine.Vector2 size, float z) {
            base.VHighlight(baseColor, size, z);
            Gizmos.DrawIcon(transform.position + new Vector3(0, size.y / 2, 0), "powerup-icon");
        }

        private void OnDrawGizmos() {
            VHighlight(UnityEngine.Color.yellow, new UnityEngine.Vector2(2, 2), 0);
        }
    }
}
