using UnityEngine;

public class CameraShake : MonoBehaviour {

    public Transform camTransform;

    // How long the object should shake for.
    public float shakeDuration;

    // Amplitude of the shake. A larger value shakes the camera harder.
    public float shakeAmount = 0.7f;
    public float decreaseFactor = 1.0f;

    Vector3 originalPos;

    void Awake() {
        if (camTransform == null) {
            camTransform = GetComponent(typeof(Transform)) as Transform;
        }
    }

    void OnEnable() {
        // Captured on each enable; shake frames offset from this rest position instead of
        // accumulating.
        originalPos = camTransform.localPosition;
    }

    void Update() {
        if (shakeDuration > 0) {
            camTransform.localPosition = originalPos + Random.insideUnitSphere * shakeAmount;

            // With decreaseFactor 2, a duration of 1 ends after half a second.
            shakeDuration -= Time.deltaTime * decreaseFactor;
        }
        else 
        {
            shakeDuration = 0f;
            camTransform.localPosition = originalPos;
        }
    }
}
