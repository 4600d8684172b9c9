/*
 * On awake, copies the serialized sorting layer name and order onto the TrailRenderer on the same
 * object, and does nothing if there is no TrailRenderer.
 */
using UnityEngine;

public class TrailRendererSorting : MonoBehaviour {

    [SerializeField]
    private string _sortingLayerName;

    [SerializeField]
    private int _sortingOrder;

    public TrailRendererSorting() {
        
    }

    private void Awake() {
        TrailRenderer trail = GetComponent<TrailRenderer>();
        if (trail != null) {
            trail.sortingLayerName = _sortingLayerName;
            trail.sortingOrder = _sortingOrder;
        }
    }
}
