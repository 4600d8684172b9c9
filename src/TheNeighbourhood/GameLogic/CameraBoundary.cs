/*
 * Draws a red wire rectangle in the editor that marks a camera area, sized by Size and shifted in
 * x and y by Offset.
 */
using UnityEngine;

namespace TheNeighbourhood.GameLogic {
    public class CameraBoundary : MonoBehaviour {

        public Vector2 Size;
        public Vector2 Offset;

        public CameraBoundary() {
            
        }

        private void OnDrawGizmos() {
            Gizmos.color = Color.red;
            Gizmos.DrawWireCube(transform.position + new Vector3(Offset.x, Offset.y, 0), new Vector3(Size.x, Size.y, transform.position.z));
        }
    }
}
