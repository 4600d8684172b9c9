/*
 * Draws a green wire box in the editor, centred on this object and sized by the serialized _size
 * vector.
 */
using UnityEngine;

namespace TheNeighbourhood.GameLogic {
    public class EnvironmentLayer : MonoBehaviour {

        public Vector3 _size;

        public EnvironmentLayer() {
        }

        private void OnDrawGizmos() {
            Gizmos.color = Color.green;
            Gizmos.DrawWireCube(transform.position, new Vector3(_size.x, _size.y, _size.z));
        }

    }
}
