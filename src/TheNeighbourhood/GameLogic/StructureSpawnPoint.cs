/*
 * A spawn point that draws its highlight from its serialized color, size and depth. On awake it
 * can also create a child trigger zone tagged "Team zone".
 */
using UnityEngine;
using SOLLETRO;

namespace TheNeighbourhood.GameLogic {
    public class StructureSpawnPoint : SpawnPoint {

        [SerializeField]
        private bool _createCollider;

        public Color _baseColor;
        public Vector2 _size;
        public float _z;

        public StructureSpawnPoint() {
        }

        public Vector2 Size {
            get {
                return _size;
            }
        }

        public override void VAwake() {
            base.VAwake();

            if (_createCollider) {
                CreateCollider();
            }
        }

        private void OnDrawGizmos() {
            base.VHighlight(_baseColor, _size, _z);
        }

        #region Private methods

        private void CreateCollider() {
            GameObject zone = new GameObject("Zone");
            // Unity requires this tag to be defined in the project, and setting a missing tag
            // throws.
            zone.tag = "Team zone";
            zone.transform.parent = transform;
            zone.transform.position = transform.position + new Vector3(
                0, _size.y / 2, 0);

            // Attach a Trigger to the wall
            BoxCollider2D wallColl = zone.AddComponent<BoxCollider2D>();
            // The trigger is 2.5 units taller than the zone and shifted down by 1.25. Its top edge
            // therefore matches the zone's top, and it reaches 2.5 below the spawn point. With
            // _size.y of 4 the zone centre is at 2 and the collider spans -2.5 to 4 relative to
            // the spawn point.
            wallColl.size = new Vector2(
                _size.x, 
                _size.y + 2.5f);
            wallColl.offset = new Vector2(0, -1.25f);
            wallColl.isTrigger = true;
        }

        #endregion

    }
}
