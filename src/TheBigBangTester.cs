/*
 * On start, uses the assigned controller or the first one found in the scene, then calls Setup
 * before Explode; if there is none, it does nothing.
 */
using UnityEngine;

using TheNeighbourhood.GameLogic;

public class TheBigBangTester : MonoBehaviour
{
    [SerializeField]
    private TheBigBangStructureCtrl _ctrl;

    private void Start()
    {
        if( _ctrl == null )
        {
            _ctrl = FindObjectOfType<TheBigBangStructureCtrl>();

            if ( _ctrl == null )
                return;
        }

        _ctrl.Setup();
        _ctrl.Explode();
    }
}
