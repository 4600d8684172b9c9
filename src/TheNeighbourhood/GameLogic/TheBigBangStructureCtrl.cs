/*
 * Runs a neutral structure that counts down a random number of turns, shown on text labels, and
 * then blows up. Each GetWaitingTimer call takes one turn off; the first time the count reaches
 * zero it starts the animation and schedules Explode. Explode breaks the structure's materials,
 * then casts a fan of rays from a point near the vehicle, pushing, spinning and damaging each
 * rigidbody hit. It recasts the rays that struck structures it destroyed, then spawns particles
 * and removes the vehicle.
 */
using Color = UnityEngine.Color;
using System.Collections.Generic;
using System.Linq;
using TheNeighbourhood.GameModel;
using SOLLETRO;
using SOLLETRO.Model;
using System.ComponentModel;
using JetBrains.Annotations;
using SOLLETRO.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace TheNeighbourhood.GameLogic {

	public class TheBigBangStructureCtrl : NeutralStructureCtrl {

		/// <summary>
		/// Angle step in degrees between blast rays: 5 gives 72 rays around the full circle.
		/// </summary>
		protected const int EXPLOSION_PRECISION = 5;

		[SerializeField]
		private int _minTurnsBeforeExplosion;
		[SerializeField]
		private int _maxTurnsBeforeExplosion;
		[SerializeField]
		protected float _explosionRadius;
		[SerializeField]
		private GameObject _explosionParticles;
		[SerializeField]
		protected float _maxExplosionForce;
		[SerializeField]
		private Text[] _turnsText;
		[SerializeField]
		protected SoundConfiguration _explosionClip;
		[SerializeField]
		protected Transform _vehicle;
		[SerializeField]
		protected float _explosionCenterExp;

		[SerializeField]
		private Animator _animator;

		protected Vector3 _explosionCenter;
		private bool _timerGiven;

		public override bool IsMoving {
			get {
				return base.IsMoving;
			}
		}

		public override void Setup() {
			// Random.Range on ints excludes the upper bound, hence the +1: min 2 and max 4 can
			// yield 2, 3 or 4.
			int turnsBeforeExplosion = Random.Range(_minTurnsBeforeExplosion, _maxTurnsBeforeExplosion + 1);
			_timerGiven = false;
			TheBigBangStructure model = new TheBigBangStructure(turnsBeforeExplosion);
			model.PropertyChanged += OnPropertyChangedHandler;
			foreach (Text text in _turnsText) {
				text.text = turnsBeforeExplosion.ToString();
			}
			SetupStructure(model);
		}

		public override float GetWaitingTimer() {
			((TheBigBangStructure)_model).Reduce();
			// _timerGiven makes the explosion trigger once even though later calls keep reducing
			// the model. Explode runs 2.1 s after the Boom trigger, and the 5 s returned is longer
			// than that delay; every other turn returns 0.
			if (!_timerGiven && ((TheBigBangStructure)_model).TurnsBeforeExplosion == 0) {
				_timerGiven = true;
				((TheBigBangStructure)_model).TurnsBeforeExplosion = 0;
				_animator.SetTrigger("Boom");
				TimerUtil.instance.CreateDelay(2.1f, () => { Explode(); });
				return 5f;
			}
			return 0f;
		}

		protected virtual void ApplyExplosion(bool removeColliders = true) {
			// Sound
			SoundManager.CreateSound(_explosionClip);
			// Removing the vehicle's colliders first keeps the blast rays from stopping on the
			// vehicle itself.
			if (removeColliders) {
				// Remove Collider
				Collider2D[] colliders = _vehicle.GetComponentsInChildren<Collider2D>();
				foreach (Collider2D col in colliders) {
					Destroy(col);
				}
			}
			// x is offset from the vehicle's world x by its local x times (_explosionCenterExp -
			// 1), so a factor of 1 puts the centre right at the vehicle's x.
			_explosionCenter = new Vector3(_vehicle.position.x + _vehicle.localPosition.x * (_explosionCenterExp - 1), _vehicle.position.y + 28); // 28 = 10cm above the ground
			IList<RaycastHit2D> hits = GetFirstHits(_explosionRadius, EXPLOSION_PRECISION);
			IList<Collider2D> alreadyHitObjects = new List<Collider2D>();
			int i = 0;
			Color debugColor = Color.white;
			// results only holds rays of objects newly hit and destroyed in a pass, so a pass that
			// destroys nothing new returns an empty list and ends the loop. Debug lines are white
			// on the first pass, red on the second, blue on the third and white after.
			while (hits.Count > 0) {
				debugColor = i == 1 ? Color.red : i == 2 ? Color.blue : Color.white;
				i++;
				hits = RedoRaycasts(ApplyExplosionToObjects(GroupHits(hits, debugColor), _maxExplosionForce, alreadyHitObjects), _explosionRadius);
			}
		}

		/// <summary>
		/// Casts one ray every precision degrees from 0 up to 359; rays that hit nothing are kept
		/// with a null collider, and GroupHits drops them.
		/// </summary>
		protected IList<RaycastHit2D> GetFirstHits(float radius, int precision) {
			IList<RaycastHit2D> hits = new List<RaycastHit2D>();
			for (int i = 0; i < 360; i += precision) {
				Vector3 rayDir = new Vector3(Mathf.Cos(i * Mathf.Deg2Rad), Mathf.Sin(i * Mathf.Deg2Rad), 0);
				hits.Add(Physics2D.Raycast(_explosionCenter, rayDir, radius));
				Debug.DrawLine(_explosionCenter, _explosionCenter + rayDir * radius, Color.green);
			}
			return hits;
		}

		/// <summary>
		/// Casts again from the centre towards each earlier hit point with the full radius,
		/// returning whatever is now first along that line.
		/// </summary>
		protected IList<RaycastHit2D> RedoRaycasts(IList<RaycastHit2D> hits, float originalRadius) {
			IList<RaycastHit2D> results = new List<RaycastHit2D>();
			foreach (RaycastHit2D hit in hits) {
				RaycastHit2D result = Physics2D.Raycast(_explosionCenter, (hit.point - (Vector2)_explosionCenter).normalized, originalRadius);
				results.Add(result);
			}
			return results;
		}

		protected IList<RaycastHit2D> ApplyExplosionToObjects(IDictionary<Collider2D, IList<RaycastHit2D>> explosionObjects, float maxForce, IList<Collider2D> alreadyHitObjects) {
			float angleClamp = maxForce / 10;
			IList<RaycastHit2D> results = new List<RaycastHit2D>();
			foreach (KeyValuePair<Collider2D, IList<RaycastHit2D>> pair in explosionObjects) {
				Collider2D explodingObject = pair.Key;
				IList<RaycastHit2D> explodingHits = pair.Value;
				RaycastHit2D closestHit = GetClosestHit(explodingHits);
				// Each collider is handled once per explosion, even if it shows up again in a
				// later pass.
				if (alreadyHitObjects.Contains(explodingObject)) {                  // Déjà pris en compte
					continue;
				}
				alreadyHitObjects.Add(explodingObject);
				Vector3 dirVec = (explodingObject.transform.position - _explosionCenter).normalized;
				float baseMaxExplosionForce = _maxExplosionForce;
				Rigidbody2D rigi = pair.Key.GetComponent<Rigidbody2D>();
				BulletCtrl bulletCtrl = rigi.transform.GetComponent<BulletCtrl>();

				Vector2 expToObj = explodingObject.transform.position - _explosionCenter;
				Vector2 expToPoint = closestHit.point - new Vector2(_explosionCenter.x, _explosionCenter.y);
				Debug.DrawLine(closestHit.point, _explosionCenter, Color.magenta, 5);

				float angle = Mathf.DeltaAngle(Mathf.Atan2(expToObj.y, expToObj.x) * Mathf.Rad2Deg, Mathf.Atan2(expToPoint.y, expToPoint.x) * Mathf.Rad2Deg);
				// angle is the signed difference in degrees between the directions to the object's
				// centre and to its nearest hit. With maxForce 500, angleClamp is 50; with radius
				// 100 the distance clamp caps at 25. So a hit 10 away at 30° gives
				// 30*50/90*(1-10/50) ≈ 13.3, and any hit 25 or farther keeps half strength.
				float torque = angle * angleClamp / 90 * (1 - Mathf.Clamp(closestHit.distance, 0, angleClamp / _explosionRadius * angleClamp) / angleClamp);

				// Application de la force sur le "rigidbody"
				if (bulletCtrl == null || !bulletCtrl.IsCurrent) {
					// The push is _maxExplosionForce times 5 along the centre-to-object direction
					// with no distance falloff, and it skips the bullet marked IsCurrent.
					rigi.AddForce(dirVec * baseMaxExplosionForce * 5);
					rigi.AddTorque(-torque, ForceMode2D.Impulse);
				}

				// Powerups hit by the blast are activated with this structure's object and take no
				// damage.
				if (rigi.transform.GetComponent<BasePowerupCtrl>() != null) {
					rigi.transform.GetComponent<BasePowerupCtrl>().ActivePowerup(gameObject);
				} else {
					// Damage is force / 50 truncated, e.g. 500 gives 10, dealt to bullets and to
					// structure materials alike.
					int structureDamages = (int)(baseMaxExplosionForce / 50.0f);
					if (bulletCtrl != null) {
						rigi.transform.GetComponent<BulletCtrl>().Model.TakeDamages(structureDamages);
					}
					StructureMaterialCtrl structureDestroyed = rigi.transform.GetComponent<StructureMaterialCtrl>();
					if (structureDestroyed != null && structureDestroyed.Model != null) {
						structureDestroyed.Model.TakeDamages(structureDamages);
						if (structureDestroyed.Model.State == StructureMaterialState.Destroyed) { // When destroyed, let us "add" this hit to the results (because it has been destroyed, and could give ability to reach others
							foreach (RaycastHit2D hit in explodingHits) {
								results.Add(hit);
							}
						}
					}
				}
			}
			return results;
		}

		/// <summary>
		/// Maps each hit collider that has a Rigidbody2D to all rays that struck it; misses and
		/// colliders without a rigidbody are dropped, so each list holds at least one hit.
		/// </summary>
		protected IDictionary<Collider2D, IList<RaycastHit2D>> GroupHits(IList<RaycastHit2D> hits, Color debugColor) {
			IDictionary<Collider2D, IList<RaycastHit2D>> hitsPerObject = new Dictionary<Collider2D, IList<RaycastHit2D>>();
			foreach (RaycastHit2D rayHit in hits) {
				if (rayHit.collider == null) {
					continue;
				}
				Debug.DrawLine(_explosionCenter, rayHit.point, debugColor, 5);
				if (rayHit.collider.GetComponent<Rigidbody2D>() != null) {              // On ne prend en compte que les objets avec Rigibody
					if (!hitsPerObject.ContainsKey(rayHit.collider)) {
						hitsPerObject[rayHit.collider] = new List<RaycastHit2D>();
					}
					hitsPerObject[rayHit.collider].Add(rayHit);
				}
			}
			return hitsPerObject;
		}

		protected RaycastHit2D GetClosestHit(IList<RaycastHit2D> hits) {
			return (from h in hits
					orderby h.distance
					select h).FirstOrDefault();
		}

		protected virtual void DestroyEffects() {
			if (_explosionParticles != null) {
				// Particles spawn 9 units above the vehicle and are destroyed after 4 seconds.
				GameObject particleSystem = Instantiate(_explosionParticles, _vehicle.position + Vector3.up * 9, _vehicle.rotation);
				Destroy(particleSystem, 4);
			}
		}

		private void OnPropertyChangedHandler(object sender, PropertyChangedEventArgs e) {
			TheBigBangStructure model = (TheBigBangStructure) sender;
			if (e.PropertyName == AbstractModel.GetPropertyName(() => model.TurnsBeforeExplosion)) {
				foreach (Text text in _turnsText) {
					text.text = model.TurnsBeforeExplosion.ToString();
				}
			}
		}

		public void Explode() {
			// Materials are broken before the blast is applied, and the label handler is removed
			// once the structure is gone.
			foreach (StructureMaterialCtrl materialCtrl in _materials) {
				materialCtrl.DestroyMaterial();
			}
			ApplyExplosion();
			DestroyEffects();
			_model.PropertyChanged -= OnPropertyChangedHandler;
			_vehicle.GetComponent<TheBigBangVehicle>().DestroyVehicle();
		}

		void OnTriggerEnter2D(Collider2D collider) {
			// Any bullet entering this trigger is destroyed.
			BulletCtrl bulletCtrl = collider.gameObject.GetComponent<BulletCtrl>();
			if (bulletCtrl != null) {
				bulletCtrl.Destroy();
			}

		}
	}
}
