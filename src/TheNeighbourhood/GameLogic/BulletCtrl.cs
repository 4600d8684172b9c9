using SOLLETRO;
using SOLLETRO.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TheNeighbourhood.GameLogic
{
	public class BulletCtrl : DynamicObject {

		#region Events

        public event EventHandler BulletExploded;
        public event EventHandler TriggerNeeded;

        #endregion

        protected const int EXPLOSION_PRECISION = 5;

        [SerializeField]
		protected float _maxBounces;
		[SerializeField]
		protected float _timeToLive;
		[SerializeField]
		protected bool _explode;
		[SerializeField]
		protected float _explosionRadius;
		[SerializeField]
		protected float _maxExplosionForce;
		[SerializeField]
		protected int _hitPoints;
		[SerializeField]
		protected bool _needsAnActionAfterFire;
		[SerializeField]
		protected bool _keepCameraFar;
		[SerializeField]
		protected bool _keepDirectionWhenBouncing;
		[SerializeField]
		protected GameObject _explosionParticles;
        [SerializeField]
        protected GameObject _boostedParticles;
        [SerializeField]
        PhysicsMaterial2D _material;
        [SerializeField]
		protected SoundConfiguration _bounceClip;
		[SerializeField]
		protected SoundConfiguration _triggerClip;
        [SerializeField]
        protected AudioClip _explosionClip;
        [SerializeField]
		Rigidbody2D _body;
		[SerializeField]
		protected GameObject _status;
		private IDictionary<string, AudioSource> _lastSources;
		protected Delay _delay;
		protected GameObject _boostedParticlesInstantiated;
		protected GameModel.Bullet _model;
		bool _bouncedThisFrame;

		public GameModel.Bullet Model
		{
			get { return _model; }
		}
		public float MaxExplosionForce {
			get { return _maxExplosionForce; }
			set { _maxExplosionForce = value; }
		}
		public float ExplosionRadius {
            get { return _explosionRadius; }
		}
		public Rigidbody2D Body {
			get { return _body; }
		}
        public bool CanDoDamages { get; set; }
        public bool DoesExplode { get { return _explode; } }
        public virtual bool NeedsAnActionAfterFire { get { return _needsAnActionAfterFire; } }
		public virtual bool KeepCameraFar { get { return _keepCameraFar; } }
		/// <summary>
		/// Counts only in the Launched or Landed states.
		/// </summary>
		public virtual bool IsMoving { get { return _body != null && (_model.State == GameModel.BulletState.Launched || _model.State == GameModel.BulletState.Landed) ? _body.velocity.magnitude > TNBH.MovementThreshold : false; } }
        public virtual bool IsCurrent { get; set; }

        public override void VFixedUpdate()
        {
            base.VFixedUpdate();
            // Cleared every physics step, so several contacts in one step count as one bounce.
            _bouncedThisFrame = false;
            // After landing, the bullet keeps turning only if it has bounces.
            if (_model.State == GameModel.BulletState.Launched || (_model.MaxBounces > 0 && _model.State == GameModel.BulletState.Landed))
            {
                OrientateBullet();
            }
        }
        public virtual void VSetupBullet () {
			_lastSources = new Dictionary<string, AudioSource>();
			_model = new GameModel.Bullet(_body.mass, _maxBounces, _timeToLive, _material.bounciness, _material.friction, _maxExplosionForce, _explosionRadius, _hitPoints);
			_model.PropertyChanged += OnModelPropertyChanged;
			// The ground copy must exist before DisableColliders; its tag keeps it out of both
			// collider toggles.
			CreateGroundCollider();
            DisableColliders();
        }

        public void Destroy () {
			_model.Destroy();
		}

		public void Discharge () {
			if (_model.Discharge()) {
				OnDischarged();
			}
		}

		public virtual void Trigger () {
			SoundManager.CreateSound(_triggerClip);
		}

		public virtual void Boost () {
			_boostedParticlesInstantiated = Instantiate(_boostedParticles, transform.position, transform.rotation);
			_boostedParticlesInstantiated.transform.parent = transform;
			_model.Boosted = true;
		}

        public void DisableColliders()
        {
            CanDoDamages = false;
            var colliders = GetComponentsInChildren<Collider2D>();
            foreach (var collider in colliders)
            {
                // The bullet passes through objects while the "Ground Only" copy keeps its solid
                // collision with the ground.
                if (collider.tag != "Ground Only")
                {
                    collider.isTrigger = true;
                }
            }
        }
        public virtual void EnableColliders()
        {
            CanDoDamages = true;
            var colliders = GetComponentsInChildren<Collider2D>();
            foreach (var collider in colliders)
            {
                // "Detonator" colliders stay triggers even once the bullet can do damage.
                if (collider.tag != "Ground Only" && collider.tag != "Detonator")
                {
                    collider.isTrigger = false;
                }
            }
        }

        #region Model event handlers

        protected virtual void VOnMaxBouncesReached () {
			_model.Destroy();
		}

		protected virtual void VOnTimeToLiveOver () {
			_model.Destroy();
		}
		protected virtual void VOnLaunched () {
            CanDoDamages = false;

            // A time to live of zero or less means no time limit.
            if (_timeToLive > 0)
			{
				_delay = TimerUtil.instance.CreateDelay(_timeToLive, () =>
				{
					VOnTimeToLiveOver();
				});
			}
		}
		protected virtual void VOnLand () {
			_model.Land();
			if (!_explode)
			{
				Destroy(_boostedParticlesInstantiated);
			}
		}
		protected virtual void VOnBounce () {
			if (_model.Bounce()) {
				VOnMaxBouncesReached();
			}
		}
		protected virtual void VOnFail (){
			if (_model.Fail()) {
				VOnDestroyed();
			}
		}

        protected override void VOnGameZoneExit()
        {
            base.VOnGameZoneExit();
            VOnFail();
        }

        protected virtual void VOnDestroyed () {
			if (_status != null)
			{
				// The status object is detached and moved out of view so it is not destroyed with
				// the bullet.
				_status.transform.SetParent(null, false);
				_status.transform.position = new Vector3(9000, 9000, 0);
			}

			// Effects and the explosion run before VDestroyBehaviour, while the bullet's position
			// and colliders still exist.
			DestroyEffects();
			if (_explode)
			{
				Destroy(_boostedParticlesInstantiated);
				Explode();
            }
            // Cancels the time-to-live timer so it cannot fire after destruction.
            if (_delay != null)
            {
                TimerUtil.instance.RemoveDelay(_delay, false);
            }
            _delay = null;
            VDestroyBehaviour();
        }

		#endregion
		
		/// <summary>
		/// Explosion script
		/// </summary>
		protected virtual void Explode () {
			ApplyExplosion();
            OnBulletExploded();
        }

        protected virtual void DestroyEffects () {
			// Explosion visual effect
			if (_explosionParticles != null)
			{
				var particuleExplosion = Instantiate(_explosionParticles, transform.position, transform.rotation);
				Destroy(particuleExplosion, 2.0f);
			}
		}

		protected virtual void ApplyExplosion (bool removeColliders = true) {

			// Explosion sound
			CreateSound(_explosionClip, 1f, true);

			// This destroy the collider of the bullet so that the ray cast can look for the other objects behind the bullet.
			if (removeColliders)
			{
				var colliders = GetComponentsInChildren<Collider2D>();
				foreach (var collider in colliders)
				{
					collider.enabled = false;
					Destroy(collider);
				}
			}
			var hits = GetFirstHits(_explosionRadius, EXPLOSION_PRECISION);
			IList<Collider2D> alreadyHitObjects = new List<Collider2D>();
            int i = 0;
            Color color = Color.white;
			// Each pass pushes every collider at most once (tracked in alreadyHitObjects). Only
			// rays whose structure was destroyed in the pass are cast again, so the blast reaches
			// objects behind it. The loop ends because a collider cannot be handled, or add rays
			// to redo, a second time.
			while (hits.Count > 0)
			{
				color = (i == 1 ? Color.red : (i == 2 ? Color.blue : Color.white));
				++i;
                hits = RedoRaycasts(ApplyExplosionToObjects(GroupHits(hits, color), _maxExplosionForce, alreadyHitObjects), _explosionRadius);
            }
		}

        protected IList<RaycastHit2D> GetFirstHits (float radius, int precision) {
			IList<RaycastHit2D> hits = new List<RaycastHit2D>();
			// With precision 5 this casts 72 rays at 0, 5, ... 355 degrees.
			for (int i = 0; i < 360; i += precision)
			{
				Vector3 direction = new Vector3(Mathf.Cos(i * Mathf.Deg2Rad), Mathf.Sin(i * Mathf.Deg2Rad), 0);
				// Each ray keeps only the first collider it meets. A miss has a null collider,
				// which GroupHits drops.
				hits.Add(Physics2D.Raycast(transform.position, direction, radius));
				Debug.DrawLine(transform.position, transform.position + direction * radius, Color.green);
			}
			return hits;
		}

        protected IList<RaycastHit2D> RedoRaycasts (IList<RaycastHit2D> hits, float originalRadius) {
			IList<RaycastHit2D> result = new List<RaycastHit2D>();
			foreach (var hit in hits)
			{
				// The ray is cast again from the centre toward the previous hit point at the full
				// radius, not from the hit point.
				var newHit = Physics2D.Raycast(transform.position, (hit.point - (Vector2)transform.position).normalized, originalRadius);
				result.Add(newHit);
			}
			return result;
		}

		protected IList<RaycastHit2D> ApplyExplosionToObjects (IDictionary<Collider2D, IList<RaycastHit2D>> explosionObjects, float maxForce, IList<Collider2D> alreadyHitObjects) {
			float maxTorque = maxForce / 10; //Maximum torque of the force
            IList<RaycastHit2D> hitsToRedo = new List<RaycastHit2D>();
            foreach (var pair in explosionObjects)
            {
                var collider = pair.Key;
                var hits = pair.Value;
                var closestHit = GetClosestHit(hits);
                if (alreadyHitObjects.Contains(collider))
				{
					continue;
				}
				alreadyHitObjects.Add(collider);
				Vector3 dist = (collider.transform.position - this.transform.position).normalized;
				// Linear falloff from the closest ray. With max force 1000, radius 10 and distance
				// 4 the force is 1000 * (1 - 0.4) = 600; at or beyond the radius it is 0.
				var forceStrength = _maxExplosionForce * (1.0f - Mathf.Clamp01(closestHit.distance / _explosionRadius));

                var rigidbody = pair.Key.GetComponent<Rigidbody2D>();
                // GroupHits keeps only colliders that carry a Rigidbody2D, so rigidbody is never
                // null here.
                var hitBullet = rigidbody.transform.GetComponent<BulletCtrl>();

                Vector2 hitVector;
                hitVector = collider.transform.position - this.transform.position;
                Vector2 shotVector = closestHit.point - new Vector2(this.transform.position.x, this.transform.position.y);
                Debug.DrawLine(closestHit.point, this.transform.position, Color.magenta, 5f);
                float hitAngle = Mathf.Atan2(hitVector.y, hitVector.x) * Mathf.Rad2Deg;
                float shotAngle = Mathf.Atan2(shotVector.y, shotVector.x) * Mathf.Rad2Deg;
                float delta = Mathf.DeltaAngle(hitAngle, shotAngle);   // this could be negative
                // Delta is in degrees in [-180, 180], so a 90 degree offset gives maxTorque before
                // distance scaling. With force 1000 (maxTorque 100), radius 10, delta 45 and
                // distance 4: 45 * 100 / 90 * (1 - 4 / 100) = 48.
                float torqueStrength = delta * maxTorque / 90 * (1 - Mathf.Clamp(closestHit.distance, 0, (maxTorque / _explosionRadius) * maxTorque) / maxTorque);
                
                // The bullet that is currently controlled is not pushed, but it still takes damage
                // further down.
                if (hitBullet == null || !hitBullet.IsCurrent)
                {
                    rigidbody.AddForce(dist * forceStrength);    //Apply the explosion force
                    rigidbody.AddTorque(-torqueStrength, ForceMode2D.Impulse);
                }
                //if collider is powerup
                if (rigidbody.transform.GetComponent<BasePowerupCtrl>() != null)
                {
                    rigidbody.transform.GetComponent<BasePowerupCtrl>().ActivePowerup(gameObject);
                    continue;
                }

                // Damage is force / 50, truncated toward zero, so a force of 600 gives 12.
                int damages = (int)(forceStrength / 50);

                if (hitBullet != null)
				{
					rigidbody.transform.GetComponent<BulletCtrl>().Model.TakeDamages(damages);
				}
				var em = rigidbody.transform.GetComponent<StructureMaterialCtrl>();
				if (em != null)
				{
					em.Model.TakeDamages(damages);
                    if (em.Model.State == GameModel.StructureMaterialState.Destroyed)
                    {
                        foreach (var hit in hits)
                        {
                            hitsToRedo.Add(hit);
                        }
                    } 
					continue;
				}
			}
            return hitsToRedo;
		}

		protected IDictionary<Collider2D, IList<RaycastHit2D>> GroupHits (IList<RaycastHit2D> hits, Color debugColor) {
			IDictionary<Collider2D, IList<RaycastHit2D>> result = new Dictionary<Collider2D, IList<RaycastHit2D>>();
			foreach (var hit in hits)
			{
				if (hit.collider == null)
				{
					continue;
				}
				Debug.DrawLine(transform.position, hit.point, debugColor, 5);
				//we don't need to filter collider because we take the first one which is necessarily a rigibody
				if (hit.collider.GetComponent<Rigidbody2D>() != null) {
					if (!result.ContainsKey(hit.collider))
					{
						result[hit.collider] = new List<RaycastHit2D>();
					}
					result[hit.collider].Add(hit);
				}
			}
			return result;
		}

		protected RaycastHit2D GetClosestHit (IList<RaycastHit2D> hits) {
			// GroupHits never builds an empty list, so the default hit is not returned here.
			return (hits.OrderBy(h => h.distance).FirstOrDefault());
		}

		private void CreateSound (AudioClip clip, float volume = 1f, bool stack= false) {
			if (clip != null)
			{
				// Unless stacking, a clip still playing is not started again. Sources are keyed by
				// clip name.
				if (!stack && _lastSources.ContainsKey(clip.name) && _lastSources[clip.name].isPlaying)
				{
					return;
				}
				GameObject gameObject = new GameObject();

				AudioSource source = gameObject.AddComponent<AudioSource>();
				source.outputAudioMixerGroup = TNBH.EffectsMixerGroup;
				source.clip = clip;
				// Volume is always kept within [0.25, 1].
				source.volume = Mathf.Clamp(volume, 0.25f, 1.0f);
				source.Play();
				_lastSources[clip.name] = source;
				TimerUtil.instance.CreateDelay(clip.length, () => {
					_lastSources.Remove(clip.name);
					Destroy(gameObject);
				});
			}
		}

		private void CreateGroundCollider () {
			var groundCollider = new GameObject();
			groundCollider.name = "Ground collider";
			groundCollider.transform.parent = transform;
			groundCollider.transform.position = transform.position;
			groundCollider.transform.localScale = new Vector3(1, 1, 1);
			// Only Box and Circle colliders on this object itself are copied; child colliders and
			// other shapes are ignored.
			foreach (var collider in GetComponents<Collider2D>())
			{
				if (collider.GetType() == typeof(BoxCollider2D))
				{
					var newCollider = groundCollider.AddComponent<BoxCollider2D>();
					newCollider.size = (collider as BoxCollider2D).size;
					newCollider.offset = (collider as BoxCollider2D).offset;
					newCollider.sharedMaterial = collider.sharedMaterial;
				}
				else if (collider.GetType() == typeof(CircleCollider2D))
				{
					var newCollider = groundCollider.AddComponent<CircleCollider2D>();
					newCollider.radius = (collider as CircleCollider2D).radius;
					newCollider.offset = (collider as CircleCollider2D).offset;
					newCollider.sharedMaterial = collider.sharedMaterial;
				}
			}
            groundCollider.tag = "Ground Only";
			groundCollider.layer = Layer.GROUND_ONLY;
		}

		protected virtual void OrientateBullet () {
			if (Body != null)
			{
				var stepVelocity = Body.velocity;
				// Orientation is skipped while the body spins, so it never fights the physics
				// rotation.
				if (stepVelocity != Vector2.zero && Body.angularVelocity == 0)
				{
					float angle = Mathf.Atan2(stepVelocity.y, stepVelocity.x) * Mathf.Rad2Deg;
					// When moving left the sprite is mirrored and the angle shifted by 180 degrees
					// so it does not appear upside down.
					if (stepVelocity.x < 0f)
					{
						angle -= 180f;
						transform.rotation = Quaternion.Euler(0, -180f, 0);
						transform.localScale = new Vector3(-1,1,1);
						if (_status != null)
						{
							_status.transform.localScale = new Vector3(-0.1f, _status.transform.localScale.y, _status.transform.localScale.z);
						}
					}
					else
					{
						transform.localScale = Vector3.one;
						if (_status != null)
						{
							_status.transform.localScale = new Vector3(0.1f, _status.transform.localScale.y, _status.transform.localScale.z);
						}
					}
					transform.rotation = Quaternion.AngleAxis(angle, Vector3.forward);
				}
			}
		}
		/// <summary>
		/// Destroys the object directly, bypassing VOnDestroyed, so no effects or explosion occur.
		/// </summary>
		void OnDischarged() {
			if (_delay != null)
			{
                TimerUtil.instance.RemoveDelay(_delay, false);
            }
			_delay = null;
			Destroy(gameObject);
		}

		protected override void OnTriggerExit2D(Collider2D collider)
        {
            base.OnTriggerExit2D(collider);
            // Colliders become solid once the bullet leaves its team zone, and only the first
            // time, since CanDoDamages then turns true.
            if (collider.tag == "Team zone" && !CanDoDamages)
            {
                EnableColliders();
            }
        }

        protected void OnBulletExploded()
        {
            if (BulletExploded != null)
            {
                BulletExploded(this, EventArgs.Empty);
            }
        }   
        
        protected void OnTriggerNeeded()
        {
            if (TriggerNeeded != null)
            {
                TriggerNeeded(this, EventArgs.Empty);
            }
        }

        protected virtual bool OnCollisionEnter2D (Collision2D collision) {
			// Trampoline contacts do nothing here.
			if (collision.gameObject.tag != "Trampoline")
			{
				StructureMaterialCtrl em = collision.gameObject.GetComponent<StructureMaterialCtrl>();
				if (em != null)
				{
					// These materials are destroyed on contact. No landing or bounce is counted,
					// and the result is true.
					if (em.MaterialType == MaterialType.Cowpeople || em.MaterialType == MaterialType.Flowers || em.MaterialType == MaterialType.Furniture)
					{
						VResetTransform();
						em.DestroyMaterial();
						return true;
					}
				}
				BasePowerupCtrl powerup = collision.gameObject.GetComponent<BasePowerupCtrl>();
				if (powerup != null)
				{
					VResetTransform();
					return true;
				}
				if (_model.State == GameModel.BulletState.Launched)
				{
					VOnLand();
				}
				// A contact also counts as a bounce only if the bullet moved more than 0.01 units
				// since the last step.
				if (!_bouncedThisFrame && Vector2.Distance(transform.position, LastPosition) > 0.01f)
				{
					// MaxBounces -1 means no limit. The sound plays only while bounces remain.
					if (_model.MaxBounces == -1 || _model.Bounces < _model.MaxBounces)
					{
						// A new configuration is built so that _bounceClip's own volume is never
						// changed.
						SoundConfiguration bounceClip = new SoundConfiguration { clip = _bounceClip.clip, mixerGroup = _bounceClip.mixerGroup, priority = _bounceClip.priority };
						// The squared impact speed is capped at 400, which is speed 20. At speed
						// 10 the volume is 100 / 400 = 0.25 of the configured volume, then raised
						// to at least 0.25.
						bounceClip.volume = _bounceClip.volume * (Mathf.Clamp(collision.relativeVelocity.sqrMagnitude, 0, 400f) / 400f);
						bounceClip.volume = Mathf.Clamp(bounceClip.volume, 0.25f, 1f);
						SoundManager.CreateSound(bounceClip);
					}
					_bouncedThisFrame = true;
					if (_keepDirectionWhenBouncing)
					{
						_body.angularVelocity = 0;
					}
					VOnBounce();
				}
				var otherBullet = (collision.gameObject.GetComponent<BulletCtrl>());
				if (otherBullet && otherBullet.Model.HitPoints > 0)
				{
					// Only the first contact normal is used.
					var damages = Mathf.RoundToInt(GetForceImpact(collision.contacts[0].normal, LastVelocity, Body.mass));
					otherBullet.Model.TakeDamages(damages);
				}
				return false;
			}
			return false;
		}
		void OnModelPropertyChanged (object sender, System.ComponentModel.PropertyChangedEventArgs e) {
			// Only State changes are handled.
			if (e.PropertyName == SOLLETRO.Model.AbstractModel.GetPropertyName(() => _model.State))
			{
				switch (_model.State)
				{
					case GameModel.BulletState.Launched :
					VOnLaunched();
					break;

					case GameModel.BulletState.Destroyed :
					VOnDestroyed();
					break;
				}
			}
		}
	}
}
