/*
 * Builds a one-team setup at start so a team structure can be tried alone. It finds a structure if
 * none is assigned, creates a team controller on this object and links them, and sets up the
 * optional neutral structure. The flip is applied before the structure's Setup, and each powerup
 * is activated only when it is assigned and its object is active.
 */
using Color = UnityEngine.Color;
using UnityEngine;
using TheNeighbourhood.GameLogic;
using TheNeighbourhood.GameModel;

public class StructureTester : MonoBehaviour
{
    #region Fields

    [SerializeField] private TeamStructureCtrl _ctrl;
    [SerializeField] private StructureCtrl _neutralCtrl;
    [SerializeField] private ShieldPowerupCtrl _shieldCtrl;
    [SerializeField] private TrampolinePowerupCtrl _trampolineCtrl;
    [SerializeField] private bool _flip;

    private Vector3 _start;

    #endregion

    #region Life Cycle

    void Start()
    {
        // With no TeamStructureCtrl assigned or in the scene, nothing at all is set up.
        if(_ctrl == null)
        {
            _ctrl = FindObjectOfType<TeamStructureCtrl>();
            if(_ctrl == null)
            {
                return;
            }
        }

        TeamCtrl teamCtrl = gameObject.AddComponent<TeamCtrl>();
        Team team = new Team("Aits", ColorUtils.UnityToModelColor(Color.white));
        teamCtrl.Setup(team);

        teamCtrl.StructureCtrl = _ctrl;

        if(_neutralCtrl != null)
        {
            _neutralCtrl.Setup(null);
        }

        if (_flip)
        {
            _ctrl.VFlip();
        }

        _ctrl.Setup(new TeamStructure(team));

        if(_shieldCtrl != null && _shieldCtrl.gameObject.activeSelf)
        {
            _shieldCtrl.Activate(teamCtrl);
        }

        if (_trampolineCtrl != null && _trampolineCtrl.gameObject.activeSelf)
        {
            _trampolineCtrl.Activate(teamCtrl);
        }
    }

    #endregion
}
