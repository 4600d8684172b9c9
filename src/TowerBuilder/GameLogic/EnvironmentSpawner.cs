/*
 * At start, for each spawn definition, clears the container's children, then places one randomly
 * chosen prefab at the container's local origin and registers it with GameManager. Errors are
 * caught and logged for each definition, so a bad definition does not stop the others.
 */
namespace TowerBuilder.GameLogic
{
    using SOLLETRO;
    using System;
    using UnityEngine;

    public class EnvironmentSpawner : GameBehaviour
    {
        [SerializeField] private SpawnDefinition[] _definitions;

        public override void VStart()
        {
            base.VStart();
            this.SetupGrounds();
        }

        private void SetupGrounds()
        {
            foreach (var spawnDef in this._definitions) {
                this.ClearChildren(spawnDef.container);
                try {
                    // Random.Range with int arguments excludes the maximum, so three prefabs give
                    // an index of 0 to 2; an empty array gives index 0, which throws and is logged
                    // below.
                    var ground = spawnDef.prefabs[UnityEngine.Random.Range(0, spawnDef.prefabs.Length)];
                    var inGame = Instantiate(ground);
                    inGame.transform.parent = spawnDef.container;
                    inGame.transform.localPosition = Vector3.zero;
                    GameManager.instance.RegisterBehaviour(inGame.gameObject, true, true, true);
                } catch (Exception e) {
                    SOLLETROLogger.Error(e.Message, this);
                }
            }
        }

        private void ClearChildren(Transform transform)
        {
            foreach (Transform t in transform) {
                // Destroy takes effect at the end of the frame, so the old children remain present
                // until then.
                Destroy(t.gameObject);
            }
        }
    }
}
