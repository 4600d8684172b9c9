/*
 * On awake, picks one random player color and applies it, converted to the model color type, to
 * each active PaintSprite in this object's hierarchy.
 */
using UnityEngine;
using SOLLETRO;

namespace TheNeighbourhood.GameLogic {
    public class CreationBab : GameBehaviour {

        public CreationBab() {
            
        }

        public override void VAwake() {
            base.VAwake();

            PaintSprite[] paintSprites = GetComponentsInChildren<PaintSprite>();
            // The integer Random.Range excludes its upper bound, so every index is valid.
            UnityEngine.Color color = TNBH.PlayerColors[Random.Range(0, TNBH.PlayerColors.Length)];

            foreach (PaintSprite s in paintSprites) {
                s.Color = ColorUtils.UnityToModelColor(color);
            }
            
        }
    }
}
