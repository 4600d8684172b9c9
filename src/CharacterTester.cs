/*
 * Drives one character controller by hand for testing. Start marks the character as taking its
 * turn and reloads it, R reloads it again, and A triggers it. A left-mouse drag aims: the press
 * stores the start point, and each held frame turns the drag vector into an angle and a power.
 * Release fires only when the last drag was at least 0.5 units long.
 */
using Color = UnityEngine.Color;
using UnityEngine;
using SOLLETRO;
using TheNeighbourhood.GameLogic;
using TheNeighbourhood.GameModel;

public class CharacterTester : MonoBehaviour
{
    public CharacterCtrl _ctrl;

    private Vector3 _start;
    float _lastMagnitude;


    private void Start()
    {
        _ctrl.Setup();
        _ctrl.Model.IsTurn = true;
        _ctrl.Standby(false);
        _ctrl.Reload();
    }


    // Update is called once per frame
    void Update()
    {
        if (_ctrl == null)
        {
            return;
        }

        if (Input.GetKeyDown(KeyCode.R))
        {
            _ctrl.Standby(false);
            _ctrl.Reload();
        }

        if (Input.GetKeyDown(KeyCode.A))
        {
            _ctrl.Trigger();
        }


        if (Input.GetMouseButtonDown(0))
        {
            // On mouse button down start counting.
            _start = (Camera.main.ScreenToWorldPoint(Input.mousePosition) + Vector3.forward);
        }
        else if (Input.GetMouseButtonUp(0))
        {
            // On mouse button up finish counting and fire
            if (_lastMagnitude >= 0.5f)
            {
                _ctrl.Fire();
                _lastMagnitude = 0;
            }
        }
        else if (Input.GetMouseButton(0))
        {
            // On mouse button counting calculate the distance and the angle

            Vector3 from = _start;
            Vector3 to = (Camera.main.ScreenToWorldPoint(Input.mousePosition) + Vector3.forward);

            Vector3 distanceVector = to - from;

            float magnitude = distanceVector.magnitude;

            _lastMagnitude = magnitude;

            if (magnitude >= 0.5f)
            {
                // The angle is the drag direction measured from the right axis plus 180, so the
                // shot points against the drag. A drag straight up gives 90 + 180 = 270, and a
                // drag 10 units long gives a power of 10 / 20 = 0.5.
                float angle = Quaternion.FromToRotation(Vector3.right, (to - from)).eulerAngles.z + 180;

                _ctrl.Aim(angle, magnitude / 20);
                Debug.DrawLine(from, to, Color.magenta);
            }
        }


    }
}
