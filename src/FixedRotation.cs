/*
 * Keeps a UI element upright by resetting its RectTransform's world rotation to identity every
 * frame.
 */
using UnityEngine;

public class FixedRotation : MonoBehaviour {

    private RectTransform _trans;

    public FixedRotation() {
        
    }

    private void Awake() {
        _trans = GetComponent<RectTransform>();
    }

    private void Update() {
        _trans.rotation = Quaternion.identity;
    }
}
