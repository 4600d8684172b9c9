/*
 * Scene wrapper around a powerup. At wake it finds the AbstractPowerupCtrl among its children and
 * forwards every collision to it. When that controller reports the hit as handled, the wrapper
 * spawns a particle burst and removes its SVG renderers, collider and rigidbody. It then shows the
 * powerup's name and plays the Collected animation. IsDangerous only switches between the
 * dangerous and normal visuals.
 */
using UnityEngine;
using SOLLETRO.Utils;
using SVGImporter;
using UnityEngine.UI;
using SOLLETRO;
using TheNeighbourhood.GameModel;

namespace TheNeighbourhood.GameLogic
{
	public class BasePowerupCtrl : GameBehaviour
	{
		[SerializeField] private GameObject _layout;
		[SerializeField] private Transform _anchor;
		[SerializeField] private GameObject _particles;
		[SerializeField] private GameObject _dangerous;
		[SerializeField] private GameObject _normal;
		[SerializeField] private Text _status;
		[SerializeField] private Animator _animator;
		public Transform Anchor { get { return _anchor; } }

        private AbstractPowerupCtrl _ctrl;

		public override void VAwake()
		{
			base.VAwake();

            // Only the first child controller is used; without one, an error is logged and later
            // calls to ActivePowerup fail on the null reference.
            _ctrl = GetComponentInChildren<AbstractPowerupCtrl>();

            if (_ctrl == null)
            {
                SOLLETROLogger.Error("There is no abstract powerup controller.", this);
            }
		}
        
        public void ActivePowerup(GameObject activer)
        {
            // Activate and rebuild
            if (_ctrl.HandleActivation(activer))
            {
                // The particle instance removes itself after two seconds.
                var particles = Instantiate(_particles, transform.position, transform.rotation);
                Destroy(particles, 2f);

                // Remove SVG and Rigidbodies
                var svg = GetComponentsInChildren<SVGRenderer>();
                foreach (var _svg in svg)
                {
                    Destroy(_svg);
                }

                // Removing physics here leaves only the animated name label, so the collected
                // powerup cannot be hit a second time.
                Destroy(GetComponent<Collider2D>());
                Destroy(GetComponent<Rigidbody2D>());
                var powerupModel = ((Powerup)_ctrl.GetModel());
                _status.text = powerupModel.Name;
                _animator.SetTrigger("Collected");
            }
        }

        /// <summary>
        /// Write-only: it just swaps which of the two visual objects is active.
        /// </summary>
        public bool IsDangerous
        {
            set
            {
                _dangerous.SetActive(value);
                _normal.SetActive(!value);
            }
        }

		private void OnCollisionEnter2D(Collision2D collision)
		{
            ActivePowerup(collision.gameObject);
		}
	}
}
