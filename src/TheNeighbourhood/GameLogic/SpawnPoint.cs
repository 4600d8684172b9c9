/*
 * Base for spawn points. In the editor it draws a translucent filled rectangle with a solid
 * outline of the given size, offset in depth by z.
 */
using UnityEngine;
using SOLLETRO;

namespace TheNeighbourhood.GameLogic {
    public class SpawnPoint : GameBehaviour {
        public SpawnPoint() {
        }

        protected virtual void VHighlight(Color baseColor, Vector2 size, float z) {
            // Highlight wall surface
            Gizmos.color = new Color(baseColor.r, baseColor.g, baseColor.b, 0.1f);
            // Adding half the height to y puts the box's bottom edge on the spawn point. The fill
            // alpha is fixed at 0.1.
            Gizmos.DrawCube(transform.position + new Vector3(0, size.y / 2, z), new Vector3(size.x, size.y, 0));

            Gizmos.color = baseColor;
            Gizmos.DrawWireCube(transform.position + new Vector3(0, size.y / 2, z), new Vector3(size.x, size.y, 0));
        }
    }
}
