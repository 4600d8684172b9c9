/*
 * A bullet that can be triggered a limited number of times, with a remaining-count label. Each
 * trigger scales its horizontal speed, replaces its vertical speed and plays an animation. When
 * boosted, each trigger also spawns a mini bullet that flies sideways. Launching requests the
 * trigger through OnTriggerNeeded.
 */
using SOLLETRO;
using UnityEngine;
using UnityEngine.UI;

namespace TheNeighbourhood.GameLogic
{
    public class DeathBirdBulletCtrl : BulletCtrl
    {
        #region Fields

        [SerializeField]
        Vector2 _multiplierForce;
        [SerializeField]
        int _maxTriggers;
        [SerializeField]
        BulletCtrl _miniBulletPrefab;
        [SerializeField]
        Animator _animator;

        /// <summary>
        /// Triggers used so far, compared with _maxTriggers.
        /// </summary>
        int _triggersAmount;
        /// <summary>
        /// The label's original text, captured in VAwake and used as a format template whose
        /// placeholder receives the remaining count.
        /// </summary>
        string _baseText;

        #endregion

        public override void VAwake () {
            base.VAwake();
            _baseText = _status.GetComponentInChildren<Text>().text;
            UpdateText();
        }

        public override void Trigger () {
            // Once the cap is reached, Trigger does nothing, including the base behaviour.
            if (_triggersAmount < _maxTriggers)
            {
                base.Trigger();
                // For example, velocity (10, -3) with multiplier (1.5, 8) becomes (15, 8).
                Body.velocity = new Vector2(Body.velocity.x * _multiplierForce.x, _multiplierForce.y);
                ++_triggersAmount;
                UpdateText();
                _animator.SetTrigger("Touch");
                if (_model.Boosted)
                {
                    SpawnMiniBullet();
                    _animator.SetTrigger("TouchBoosted");
                }
            }
        }

        protected override void VOnLaunched()
        {
            base.VOnLaunched();
            OnTriggerNeeded();
        }

        #region Private Methods

        void SpawnMiniBullet () {
			BulletCtrl newBullet = Instantiate(_miniBulletPrefab);
			newBullet.transform.position = transform.position;
			// AngleAxis with 0 degrees yields the identity rotation.
			newBullet.transform.rotation = Quaternion.AngleAxis(0.0f, Vector3.right);
			GameManager.instance.RegisterBehaviour(newBullet, true, true);
			newBullet.VSetupBullet();
            newBullet.Model.State= GameModel.BulletState.Launched;
			// The mini bullet gets a trigger collider whenever this bullet cannot do damage.
			newBullet.GetComponent<Collider2D>().isTrigger = !CanDoDamages;
			newBullet.IsCurrent = true;
			// It moves at speed 100 along x, in the direction of this bullet's x velocity.
			// Mathf.Sign(0) is 1, so it moves right when x velocity is zero.
			newBullet.Body.velocity = Vector3.right * Mathf.Sign(Body.velocity.x) * 100; 
		}

        void UpdateText () {
            // For example, with _maxTriggers 3 and one trigger used, this shows 2.
            _status.GetComponentInChildren<Text>().text = string.Format(string.Format(_baseText, _maxTriggers - _triggersAmount));
        }

        #endregion
    }
}
