/*
 * Applies a color to the SVGRenderer and ParticleSystem on the same object. The two write-only
 * properties accept either a model color, which ColorUtils converts, or a Unity color used
 * directly.
 */
using UnityEngine;
using TheNeighbourhood.GameModel;
using SVGImporter;

namespace TheNeighbourhood.GameLogic {
    public class PaintSprite : MonoBehaviour {
        public PaintSprite() {
            
        }

        /// <summary>
        /// The desired color.
        /// </summary>
        public TheNeighbourhood.GameModel.Color Color {
            set {
                SetColor(ColorUtils.ModelToUnityColor(value));
            }
        }


        public UnityEngine.Color UnityColor {
            set {
                SetColor(value);
            }
        }

        #region Private methods

        /// <summary>
        /// Each component is optional and is set only when present. Components on child objects are
        /// not touched.
        /// </summary>
        private void SetColor(UnityEngine.Color color) {
            // Gather renderers
            SVGRenderer rend = GetComponent<SVGRenderer>();
            if (rend != null) {
                rend.color = color;
            }

            ParticleSystem part = GetComponent<ParticleSystem>();
            if (part != null) {
                part.startColor = color;
            }
        }

        #endregion
    }
}
