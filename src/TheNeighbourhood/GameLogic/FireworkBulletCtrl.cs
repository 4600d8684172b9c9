/*
 * A bullet that flies straight until it is a set distance from its launch point or its last loop
 * exit. It then slows down and turns its velocity a little every frame until Trigger restores the
 * speed. VOnLaunched records the start, VFixedUpdate checks the distance, StartLoop enters the
 * loop, VUpdate steers it and Trigger ends it. Up to MAX_TRIGGER loops are allowed, and the status
 * label counting them is shown only around a loop. Hitting a trampoline while looping reverses the
 * turn direction.
 */
using SOLLETRO.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace TheNeighbourhood.GameLogic
{
    public class FireworkBulletCtrl : BulletCtrl
    {
        #region Fields

        [SerializeField]
        private ParticleSystem _followingParticles;
                
        /// <summary>
        /// Both bounds are equal, so Random.Range in VSetupBullet always yields 42.
        /// </summary>
        const float MIN_INIT_DISTANCE = 42f;
        const float MAX_INIT_DISTANCE = 42f;
        /// <summary>
        /// Degrees per second, applied in Loop scaled by Time.deltaTime.
        /// </summary>
        const float ANGLE = 180f;
        /// <summary>
        /// Entering a loop multiplies the velocity by this value and Trigger divides it back, for
        /// example 20, then 6, then 20 again.
        /// </summary>
        const float SLOW_FACTOR = 0.3f;
        const int MAX_TRIGGER = 3;

        float _distance;
        bool _isLooping;
        int _nbOfRotation;
        Vector2 _launchedPosition;
        string _baseText;
        float _direction;
        float _baseSpeed;

        #endregion

        public override void VAwake()
        {
            base.VAwake();
            _baseText = _status.GetComponentInChildren<Text>().text;
            _status.SetActive(false);            
        }

        public override void VFixedUpdate()
        {
            base.VFixedUpdate();
            CheckFireworkRotation();
        }

        public override void VSetupBullet () {
			base.VSetupBullet();
			_nbOfRotation = 0;
            UpdateText();
            _distance = Random.Range(MIN_INIT_DISTANCE, MAX_INIT_DISTANCE);
        }

        public override void Boost()
        {
            base.Boost();
            _maxExplosionForce *= 1.5f;
            _explosionRadius *= 1.5f;
        }

        protected override void OrientateBullet()
        {
			if (Body != null)
			{
				var stepVelocity = Body.velocity;
				// Facing follows velocity only while the body is not spinning. A zero velocity is
				// skipped because it has no direction.
				if (stepVelocity != Vector2.zero && Body.angularVelocity == 0)
				{
					float angle = Mathf.Atan2(stepVelocity.y, stepVelocity.x) * Mathf.Rad2Deg;
					transform.rotation = Quaternion.AngleAxis(angle , Vector3.forward);
				}
			}
		}

        void CheckFireworkRotation () {
			// A loop starts only when launched, not already looping, beyond _distance and under
			// the loop cap.
			if (_model.State == GameModel.BulletState.Launched && !_isLooping && Vector3.Distance(_launchedPosition, transform.position) > _distance && _nbOfRotation < MAX_TRIGGER)
			{
				StartLoop();
			}
		}
		protected override void VOnLaunched () {
			base.VOnLaunched();
			_launchedPosition = transform.position;
            _followingParticles.Play();
		}
		void StartLoop () {
			_status.SetActive(true);
			_isLooping = true;
			_nbOfRotation++;
			// The sign of the x velocity fixes the turn: +1 gives a positive z rotation in Loop.
			_direction = Mathf.Sign(Body.velocity.x);
			LastVelocity *= SLOW_FACTOR;
			Body.velocity = LastVelocity;
            OnTriggerNeeded();
        }
		public override void VUpdate () {
			base.VUpdate();
			if (_isLooping)
			{
				Loop();
			}
		}
		void Loop (){
			if (Body != null)
			{
				Vector3 rot = Quaternion.Euler(new Vector3(0, 0, ANGLE * _direction * Time.deltaTime)) * LastVelocity;
				Body.velocity = rot;
				Body.angularVelocity = LastAngularVelocity;
			}
		}
		public override void Trigger () {
			base.Trigger();
			if (_isLooping)
			{
				_isLooping = false;
				// Resetting the start point makes the next loop wait for another _distance of
				// travel.
				_launchedPosition = transform.position;
				LastVelocity /= SLOW_FACTOR;
				Body.velocity = LastVelocity;
                UpdateText();
				// Hiding the label is delayed 0.2 s so the updated count is briefly visible.
				TimerUtil.instance.CreateDelay(0.2f, () =>
				{
					_status.SetActive(false);
				});
			}
		}

        void UpdateText()
        {
            _status.GetComponentInChildren<Text>().text = string.Format(string.Format(_baseText, MAX_TRIGGER - _nbOfRotation));
        }

        protected override bool OnCollisionEnter2D(Collision2D collision)
        {
            base.OnCollisionEnter2D(collision);
            if (collision.gameObject.tag == "Trampoline" && _isLooping)
            {
                // Capturing the bounced velocity makes Loop rotate the new heading, and the turn
                // direction is reversed.
                LastVelocity = Body.velocity;
                _direction *= -1;
            }
            // Returns false whatever the base call returned.
            return false;
        }
    }
}
