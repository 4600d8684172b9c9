/*
 * Drives one weapon: it holds a Weapon model, loads bullets from a prefab at the spawn point,
 * shows predicted trajectory dots and a drag indicator while aiming, and launches the bullet.
 * Setup must run first, since it creates the model, dots and indicator. Color should be set before
 * Setup, because the colours are applied there. A turn goes through Reload or AimAt, which loads a
 * bullet if needed, then Fire, which launches with the velocity last computed in the fixed update.
 * Standby hides the aids and discharges an unfired bullet, and a change of the model's Boosted
 * flag toggles the boost effects.
 */
using Color = UnityEngine.Color;
using UnityEngine;
using SOLLETRO;
using SOLLETRO.Model;
using TheNeighbourhood.GameModel;
using System.ComponentModel;
using SVGImporter;

namespace TheNeighbourhood.GameLogic {
	public class WeaponCtrl : SOLLETRO.GameBehaviour, IModelCtrl {
		/// <summary>
		/// Easing rate for angle and power: with a deltaTime of 0.02 s, each update closes half of
		/// the remaining gap.
		/// </summary>
		private const float SMOOTH = 25f;

		protected BulletCtrl _bulletCtrl;

		[SerializeField]
		private string _name;
		[SerializeField]
		private string _description;

		// Audio
		[SerializeField]
		private AudioClip _fireClip;
		[SerializeField]
		private AudioClip _aimClip;

		// Weapon
		[SerializeField]
		protected BulletCtrl _bulletPrefab;
		[SerializeField]
		private Transform _bulletSpawnPoint;

		// Trajectory
		[SerializeField]
		private Transform _trajectoryPointPrefab;
		[SerializeField]
		private int _trajectoryPointsAmount = 20;
		[SerializeField]
		private float _predictionTime;
		[SerializeField]
		private float _torque;
		[SerializeField]
		private float _power;
		[SerializeField]
		private float _minPower;
		[SerializeField]
		private float _fingerPosStartOffset;

		// Boosted weapon
		[SerializeField]
		private ParticleSystem _boostedParticlesPrefab;
		private ParticleSystem _boostedWeaponParticles;

		// Game data
		protected Weapon _model;
		private Color _color;
		private Transform[] _points;
		/// <summary>
		/// Launch velocity derived from the eased angle and power; FireBullet uses the last value
		/// stored here.
		/// </summary>
		private Vector2 _velocity;
		// Target Data
		private float _targetAngle;
		private float _currentPower;
		private float _currentAngle;
		private float _targetPower;

		/// <summary>
		/// Lets the aim sound play once per aim, until Standby resets it.
		/// </summary>
		private bool _hasAimed;

		private Transform _fingerLine;
		private Transform _fingerCircle;
		private Transform _fingerStart;

		public Color Color {
			get {
				return _color;
			}
			set {
				_color = value;
			}
		}

		public Weapon Model {
			get {
				return _model;
			}
		}

		public bool IsCharged {
			get {
				// A bullet counts as charged only while it exists and its model is Ready.
				return _bulletCtrl != null && (_bulletCtrl.Model.State == BulletState.Ready);
			}
		}

		public Transform BulletSpawnPoint {
			get {
				return _bulletSpawnPoint;
			}
		}

		public override void VFixedUpdate() {
			base.VFixedUpdate();
			// The trajectory and indicator only update while aiming with a loaded bullet that has
			// a body.
			if (_model == null || _model.State != WeaponState.Aim || _bulletCtrl == null || _bulletCtrl.Body == null) {
				return;
			}
			UpdateTrajectory();
			UpdateFingerPosition();
		}

		#region IModelCtrl Members

		public AbstractModel GetModel() {
			return Model;
		}

		#endregion

		#region Lifecycle

		public void Setup() {
			_model = new Weapon(_name, _description);
			// Set up trajectory points
			_points = new Transform[_trajectoryPointsAmount];
			for (int i = 0; i < _trajectoryPointsAmount; i++) {
				_points[i] = Instantiate(_trajectoryPointPrefab).transform;
				// Color is clear by default when never set, so the dots fall back to white.
				Color color = Color == Color.clear ? Color.white : Color;
				_points[i].gameObject.GetComponentInChildren<SVGRenderer>().color = color;
				// Dots are detached and hidden from the hierarchy, so they stay in world space
				// wherever the weapon moves.
				_points[i].parent = null;
				_points[i].gameObject.hideFlags = HideFlags.HideInHierarchy;
			}
			_fingerLine = Instantiate(TNBH.FingerLine);
			_fingerCircle = Instantiate(TNBH.FingerCircle);
			_fingerStart = Instantiate(TNBH.FingerStart);
			_fingerLine.parent = null;
			_fingerCircle.parent = null;
			_fingerStart.parent = null;
			_fingerLine.gameObject.hideFlags = HideFlags.HideInHierarchy;
			_fingerCircle.gameObject.hideFlags = HideFlags.HideInHierarchy;
			_fingerStart.gameObject.hideFlags = HideFlags.HideInHierarchy;
			_fingerLine.position = _bulletSpawnPoint.position;
			_fingerStart.position = _bulletSpawnPoint.position;
			PaintSprite[] sprites = _fingerLine.GetComponentsInChildren<PaintSprite>();
			foreach (PaintSprite sp in sprites) {
				sp.UnityColor = Color;
			}
			sprites = _fingerCircle.GetComponentsInChildren<PaintSprite>();
			foreach (PaintSprite sp in sprites) {
				sp.UnityColor = Color;
			}
			HidePoints();
			_model.PropertyChanged += OnWeaponPropertyChanged;
		}

		public void Standby() {
			_hasAimed = false;
			_model.Standby();
			HidePoints();
			if (IsCharged) {
				_bulletCtrl.Discharge();
			}
		}

		public virtual void Reload() {
			BulletCtrl bulletCtrl = null;
			// Reset weapon rotation
			transform.localRotation = Quaternion.Euler(transform.localEulerAngles.x, transform.localEulerAngles.y, 0f);
			// Reuses the ready bullet if there is one, otherwise creates a fresh one.
			if (IsCharged) {
				bulletCtrl = _bulletCtrl;
			} else {
				bulletCtrl = RegisterAndGetBullet();
			}
			// Load bullet in gun and apply corresponding appearance
			if (_model.Reload(bulletCtrl.Model)) {
				_bulletCtrl = bulletCtrl;
				PlaceBullet(_bulletCtrl);
			}
			_bulletCtrl.gameObject.SetActive(false);
		}

		public virtual void AimAt(float angle, float powerRatio) {
			if (_model.Aim()) {
				if (!IsCharged) {
					Reload(); // Reload bullet
				}
				if (!_hasAimed) {
					SoundManager.CreateSound(_aimClip, TNBH.EffectsMixerGroup);
					_hasAimed = true;
				}
				// The ratio is clamped to 0..1, scaled by _power, then raised to at least
				// _minPower: with power 20 and min 5, a ratio of 0.1 gives 5 and 1.5 gives 20.
				_targetPower = Mathf.Clamp(Mathf.Clamp01(powerRatio) * _power, _minPower, _power);
				_targetAngle = angle;
			}
		}

		public virtual BulletCtrl Fire() {
			BulletCtrl ctrl = null;
			// Returns null when the model refuses to fire.
			if (_model.Fire()) {
				FireBullet(_bulletCtrl);
				HidePoints();
				ctrl = _bulletCtrl;
				DestroyBoostParticles();
			}
			return ctrl;
		}

		public virtual void TriggerSecondAbility() {
			if (_bulletCtrl != null) {
				_bulletCtrl.Trigger();
			}
		}

		protected virtual BulletCtrl RegisterAndGetBullet() {
			BulletCtrl ctrl = Instantiate(_bulletPrefab);
			// Each new bullet is registered with the game manager and set up before it is
			// coloured.
			GameManager.instance.RegisterBehaviour(ctrl.gameObject, true, true, true);
			ctrl.VSetupBullet();
			// Apply Color configuration
			PaintSprite[] sprites = ctrl.GetComponentsInChildren<PaintSprite>();
			foreach (PaintSprite sp in sprites) {
				sp.UnityColor = Color == Color.clear ? Color.white : Color;
			}
			return ctrl;
		}

		protected virtual void PlaceBullet(BulletCtrl ctrl) {
			ctrl.transform.parent = _bulletSpawnPoint;
			ctrl.transform.localPosition = Vector3.zero;
			ctrl.Body.isKinematic = true; // Disable physics to prevent movement
		}

		protected virtual void FireBullet(BulletCtrl bulletCtrl) {
			bulletCtrl.gameObject.SetActive(true);
			bulletCtrl.Body.isKinematic = false;
			bulletCtrl.transform.parent = null; // Move bullet out
			// Uses the velocity from the last trajectory update, then adds the configured spin and
			// resets the rotation.
			bulletCtrl.Body.velocity = _velocity;
			bulletCtrl.Body.AddTorque(_torque, ForceMode2D.Impulse);
			bulletCtrl.transform.rotation = Quaternion.Euler(0f, 0f, 0f);
			SoundManager.CreateSound(_fireClip, TNBH.EffectsMixerGroup);
		}

		protected virtual void ToggleBoost(bool boosted) {
			DestroyBoostParticles();
			if (boosted) {
				// Boosting also boosts the loaded bullet, so a bullet must be loaded when Boosted
				// turns true.
				_bulletCtrl.Boost();
				CreateBoostParticles();
			} else {
				DestroyBoostParticles();
			}
		}

		protected virtual void DestroyBoostParticles() {
			if (_boostedWeaponParticles != null) {
				Destroy(_boostedWeaponParticles.gameObject);
			}
		}

		protected virtual void CreateBoostParticles() {
			// Particles are placed at the weapon's current position without a parent, so they do
			// not follow it.
			_boostedWeaponParticles = Instantiate(_boostedParticlesPrefab, transform.position, transform.rotation);
			_boostedWeaponParticles.Play();
		}

		#endregion

		private void UpdateTrajectory() {
			_currentAngle = Mathf.LerpAngle(_currentAngle, _targetAngle, SMOOTH * Time.deltaTime);
			_currentPower = Mathf.Lerp(_currentPower, _targetPower, SMOOTH * Time.deltaTime);
			_velocity = new Vector2(Mathf.Cos(_currentAngle * Mathf.Deg2Rad) * _currentPower, Mathf.Sin(_currentAngle * Mathf.Deg2Rad) * _currentPower);
			float constantStep = Time.fixedDeltaTime;
			Vector2 velocity = _velocity;
			Vector2 pos = _bulletSpawnPoint.position;

			// With _predictionTime 2 and a step of 0.02 this simulates 100 steps. With 20 dots the
			// step is 5, so dots fall at steps 0, 5, …, 95; rounding up keeps the dot count within
			// the array.
			int positionCountsTracked = (int)(_predictionTime / constantStep);
			int step = Mathf.CeilToInt((float)positionCountsTracked / _trajectoryPointsAmount);
			float checkPointAt = 0f;
			int pointIndex = 0;
			for (int i = 0; i < positionCountsTracked; i++) {
				// Uses the loaded body's own gravity scale and drag, so the dots follow that
				// bullet's settings.
				velocity += Physics2D.gravity * constantStep * _bulletCtrl.Body.gravityScale;
				velocity *= Mathf.Clamp01(1.0f - _bulletCtrl.Body.drag * constantStep); // This assume drag is independent of mass, which is not true in reality but whatever
				Vector2 newPosition = pos + velocity * constantStep;
				if (i >= checkPointAt) {
					checkPointAt += step;
					DrawAt(newPosition, _points[pointIndex++]);
				}
				Debug.DrawLine(pos, newPosition, Color.yellow);
				pos = newPosition;
			}
		}

		private void UpdateFingerPosition() {
			// Unit vector opposite the aim direction; the indicator is drawn on that side of the
			// spawn point.
			Vector3 start = new Vector3(Mathf.Cos((_currentAngle + 180f) * Mathf.Deg2Rad), Mathf.Sin((_currentAngle + 180f) * Mathf.Deg2Rad), 0);
			_fingerLine.gameObject.SetActive(true);
			_fingerStart.gameObject.SetActive(true);
			_fingerCircle.gameObject.SetActive(true);
			Vector3 position = _bulletSpawnPoint.position + start * _fingerPosStartOffset;
			_fingerLine.position = position;
			_fingerStart.position = position;
			// Adding 90° turns the sprites' local up axis away from the aim, along start.
			Quaternion rotation = Quaternion.AngleAxis(_currentAngle + 90f, Vector3.forward);
			_fingerLine.rotation = rotation;
			_fingerStart.rotation = rotation;
			// Line length scales with power, up to 11 units at full power, and the circle sits at
			// its far end.
			float distance = 11f * Mathf.Clamp01(_currentPower / _power);
			Vector3 scale = new Vector3(_fingerLine.localScale.x, distance, _fingerLine.localScale.z);
			_fingerLine.localScale = scale;
			Vector3 circlePos = _fingerLine.position + distance * start;
			_fingerCircle.position = circlePos;
		}

		private void DrawAt(Vector2 p, Transform point) {
			point.transform.position = p;
			point.gameObject.SetActive(true);
		}

		private void HidePoints() {
			foreach (Transform point in _points) {
				point.gameObject.SetActive(false);
			}
			_fingerLine.gameObject.SetActive(false);
			_fingerStart.gameObject.SetActive(false);
			_fingerCircle.gameObject.SetActive(false);

		}

		private void OnWeaponPropertyChanged(object sender, PropertyChangedEventArgs e) {
			// Only the Boosted property is handled; other model changes are ignored.
			if (e.PropertyName == AbstractModel.GetPropertyName(() => Model.Boosted)) {
				ToggleBoost(Model.Boosted);
			}
		}
	}
}
