/*
 * Creates a character at this spawn point. It takes the serialized prefab list, filters it by
 * latency-mode exclusions and an optional list of allowed names, and picks one at random. If
 * filtering leaves nothing, it loads a prefab by a random allowed name from the Characters
 * resources, or else uses TNBH.FallbackBab. It then tints every PaintSprite under the new
 * character. In the editor a gizmo draws the spawn area with a character icon.
 */
using UnityEngine;
using System.Linq;
using SOLLETRO;
using TheNeighbourhood.GameModel;
using System.Collections.Generic;

namespace TheNeighbourhood.GameLogic {
    public class CharacterSpawnPoint : SpawnPoint {

        [SerializeField]
        public CharacterCtrl[] _availableCharacters;
      
        public CharacterCtrl GetCharacter(TheNeighbourhood.GameModel.Color color, bool latencyMode, IList<string> availableBabs = null) {
            // An empty array is only logged. Execution continues, and with no candidates the
            // fallback paths below choose the prefab.
            if (_availableCharacters.Length == 0) {
                SOLLETROLogger.Error("There is no available character for this spawn point.", this);
            }
            CharacterCtrl[] candidates = _availableCharacters;
            if (latencyMode) {
                // The latency exclusions are applied first and the allow-list second. For example,
                // with candidates A, B and C, B excluded and an allow-list of {C}, only C is left.
                candidates = candidates.Where(c => ! TNBH.ExcludedBabsFromLatencyMode.Contains(c.Name)).ToArray();
            }
            // A null or empty allow-list turns this filter off, so every latency-filtered
            // candidate stays eligible.
            if (availableBabs != null && availableBabs.Count > 0) {
                candidates = candidates.Where(c => availableBabs.Contains(c.Name)).ToArray();
            }
            CharacterCtrl prefab = TNBH.FallbackBab;
            if (candidates.Length > 0) {
                prefab = candidates[UnityEngine.Random.Range(0, candidates.Length)];
            } else if (availableBabs != null && availableBabs.Count > 0) {
                string babName = availableBabs[UnityEngine.Random.Range(0, availableBabs.Count)];
                // We have to load all babs prefabs manually, since none of the allowed Babs is in the scene...
                CharacterCtrl[] loaded = Resources.LoadAll<CharacterCtrl>("Characters");
                // SingleOrDefault gives null when no loaded prefab has that name and throws when
                // more than one does.
                prefab = loaded.SingleOrDefault(c => c.Name == babName);
            }
            CharacterCtrl result = Instantiate(prefab);
            result.transform.parent = transform;
            // The character is parented first, so a zero local position puts it exactly on the
            // spawn point.
            result.transform.localPosition = Vector3.zero;

            // Tell all children PaintSprite components to change their color
            PaintSprite[] comps = 
                result.GetComponentsInChildren<PaintSprite>(true);

            // Passing true above includes inactive children, so parts that are hidden now are
            // tinted as well.
            foreach (PaintSprite c in comps) {
                c.Color = color;
            }


            return result;
        }

        protected override void VHighlight(UnityEngine.Color baseColor, UnityEngine.Vector2 size, float z) {
            base.VHighlight(baseColor, size, z);
            // The icon sits at the vertical centre of the highlighted box, because the box's
            // bottom edge is on the spawn point.
            Gizmos.DrawIcon(transform.position + new Vector3(0, size.y / 2, 0), "character-icon");
        }

        private void OnDrawGizmos() {
            VHighlight(UnityEngine.Color.yellow, new UnityEngine.Vector2(2.5f, 3f), 0);
        }

    }
}
