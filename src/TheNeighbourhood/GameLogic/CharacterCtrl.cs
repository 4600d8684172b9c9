/*
 * Drives one playable character. Setup creates the main weapon, a floating weapon-name label, a
 * hidden suicide cannon and the Character model, then subscribes to the model's property changes.
 * Aim, Fire, Die and Standby first ask the model and only change the scene when it agrees; Suicide
 * calls the model and then swaps to the cannon. Model changes drive the animator state and show or
 * hide the weapon when the turn changes, restoring the default weapon if the cannon is still
 * equipped. Physics callbacks kill the character on tilting past 20 degrees, hard impacts, or
 * leaving its platform or a Boundary.
 */
using Color = UnityEngine.Color;
using System;
using System.ComponentModel;
using SOLLETRO.Model;
using TheNeighbourhood.GameModel;
using UnityEngine;
using UnityEngine.UI;
using SOLLETRO;
using SOLLETRO.Utils;
using System.Timers;
namespace TheNeighbourhood.GameLogic
{
    using SVGImporter;

    public class CharacterCtrl : GameBehaviour, IModelCtrl, IGenerated
    {
		#region Fields
        /// <summary>
        /// The weapon currently in use: the main weapon, or the suicide cannon between Suicide and
        /// GiveDefaultWeapon.
        /// </summary>
        private WeaponCtrl _weaponCtrl;
        /// <summary>
        /// Holds the main weapon while the suicide cannon is equipped so GiveDefaultWeapon can put
        /// it back.
        /// </summary>
        private WeaponCtrl _firstWeaponCtrl;
        private SuicideCannonCtrl _suicideCannon;

        // Prefab related
        [SerializeField] private string _name;
        [SerializeField] private Transform _weaponContainer;
        [SerializeField] private Animator _animator;
        [SerializeField] private RuntimeAnimatorController _animatorController;
        [SerializeField] private WeaponCtrl _weaponPrefab;
        [SerializeField] private CharacterSounds _soundsPrefab;
        private CharacterSounds _sounds;
        private GameObject _weaponName;

        // Properties
        private Character _model;
        /// <summary>
        /// Copied into each weapon by CreateWeapon, so it must be set before Setup to colour them.
        /// </summary>
        private Color _color;
        #endregion
		
		#region Exposed fields
        /// <summary>
        /// Set by Flip; Aim uses it to mirror the angle sent to the animator.
        /// </summary>
        private bool _flipped;
        /// <summary>
        /// The first structure piece whose trigger the character entered; leaving it kills the
        /// character.
        /// </summary>
        private GameObject _connectedPlatform;
        #endregion

        #region Properties
        public WeaponCtrl WeaponCtrl
        {
            get { return _weaponCtrl; }
        }

        public Character Model
        {
            get { return _model; }
        }

        // prefab Name
        public string Name
        {
            get { return _name; }
        }

        // Chracter Color
        public Color Color
        {
            get { return _color; }
            set { _color = value; }
        }

        // Transparency
        private float TransparencyLevel
        {
            set
            {
                // Changes only the alpha of every child SVG renderer and keeps each one's colour.
                var svgRenderer = GetComponentsInChildren<SVGRenderer>();
                if (svgRenderer.Length > 0)
                {
                    foreach (var renderer in svgRenderer)
                    {
                        Color c = renderer.color;
                        c.a = value;
                        renderer.color = c;
                    }
                }
            }
        }
        #endregion
        #region Update
        public override void VUpdate()
        {
            base.VUpdate();

            // Scene-view debug line from the character to its platform.
            if (_connectedPlatform != null)
            {
                Debug.DrawLine(transform.position, _connectedPlatform.transform.position, Color.red);
            }

            CheckRotation();
        }
        #endregion
        #region Callback stuff
        private void OnDestroy()
        {
            // Removes the handler added in VSetupCharacter.
            _model.PropertyChanged -= OnModelPropertyChanged;
        }
        #endregion

        #region Methods

        // Setup for a Character. Create a weapon instance and a new model.
        public void Setup()
        {
            VSetupCharacter();
        }

        // Set the aiming of the weapon.
        public void Aim(float angle, float power)
        {
            // Nothing happens unless the model allows aiming in its current state.
            if (_model.Aim())
            {
                // Rotate the weapon
                _weaponCtrl.AimAt(angle, power);

                // Show the svg and hide the weapon name
                TransparencyLevel = 1f;
                _weaponName.SetActive(false);

                // Animate
                angle = angle % 360;
                float angleNormalized = angle / 360f;
                if (_flipped)
                {
                    // Mirrors the animator value for a flipped character, for example 30 degrees
                    // gives 0.0833, which becomes 0.5 - 0.0833 = 0.4167 (150 degrees); 0.75 stays
                    // 0.75.
                    angleNormalized = angleNormalized > .5f ? .5f + (1f - angleNormalized) : .5f - angleNormalized;
                }
                _animator.SetFloat("Angle", angleNormalized);
            }
        }

        // Fire using the weapon
        public BulletCtrl Fire()
        {
            // Returns null when the model refuses to fire, so callers must check before using the
            // bullet.
            if (_model.Fire())
            {
                _sounds.Fire();
                _animator.SetTrigger("Fire !");
                return _weaponCtrl.Fire();
            }
            return null;
        }

        // Trigger
        public void Trigger()
        {
            // Goes straight to the weapon without asking the model.
            _weaponCtrl.TriggerSecondAbility();
        }

        // Suicide using the suicide cannon
        // The character won't shoot but will be able to shoot after, with his normal
        // weapon.
        public void Suicide()
        {
            // The model's answer is not checked; the swap below always happens.
            _model.Suicide();

            // Enable the suicide weapon and disable the default one.
            _weaponContainer.gameObject.SetActive(false);
            // The cannon is parented to the character root in VSetupCharacter, so hiding the
            // weapon container above leaves it visible.
            _suicideCannon.Character = _model;
            _suicideCannon.gameObject.SetActive(true);
            _firstWeaponCtrl = _weaponCtrl;
            _weaponCtrl = _suicideCannon;
            // The model now points at the cannon's weapon model, which GiveDefaultWeapon later
            // reverses.
            _model.Weapon = _weaponCtrl.Model;
            _animator.SetBool("Suicide", true);

            // Disable colliders
            var colliders = GetComponentsInChildren<Collider2D>();
            foreach (Collider2D c in colliders)
            {
                c.enabled = false;
            }
            GetComponent<Rigidbody2D>().isKinematic = true;
        }

        // Give the default weapon back
        private void GiveDefaultWeapon()
        {
            _weaponContainer.gameObject.SetActive(true);
            _suicideCannon.gameObject.SetActive(false);
            _weaponCtrl = _firstWeaponCtrl;
            _model.Weapon = _weaponCtrl.Model;
            _animator.SetBool("Suicide", false);

            // Enable colliders
            var colliders = GetComponentsInChildren<Collider2D>();
            foreach (Collider2D c in colliders)
            {
                c.enabled = true;
            }
            GetComponent<Rigidbody2D>().isKinematic = false;
            _model.Standby();
        }

        // Reload the weapon
        public void Reload()
        {
            _weaponCtrl.Reload();
        }

        // Make the character die
        public void Die()
        {
            // Acts only when the model accepts the death, so repeated calls from tilt or
            // collisions do not replay the sound.
            if (_model.Die())
            {
                _sounds.Die();

                // Disable each remaining colliders and remove the rigidbody
                var colliders = GetComponentsInChildren<Collider2D>();
                foreach (Collider2D c in colliders)
                {
                    Destroy(c);
                }
                Destroy(GetComponent<Rigidbody2D>());

                // Disable the weapon
                _weaponCtrl.Standby();

                _weaponContainer.gameObject.SetActive(false);
            }
        }

        // End the character's turn
        public bool Standby(bool shootCancelled)
        {
            bool standby = false;
            if (_model.Standby())
            {
                _weaponCtrl.Standby();
                standby = true;
            }
            return standby;
        }

        // Return the Character's model
        public AbstractModel GetModel()
        {
            return _model;
        }
        #endregion

        /// <summary>
        /// The order matters: the main weapon must exist before the model, which is built from its
        /// weapon model. Both weapon visuals start hidden and are shown when the model's IsTurn
        /// changes.
        /// </summary>
        protected virtual void VSetupCharacter()
        {
            // Create the weapon and get the model
            _weaponCtrl = CreateWeapon<WeaponCtrl>(_weaponPrefab);
            _weaponName = Instantiate(TNBH.WeaponName).gameObject;
            _weaponName.transform.SetParent(_weaponContainer);
            // The label sits half a unit below the character and is a child of the weapon
            // container, so it hides with it.
            _weaponName.transform.position = transform.position + Vector3.down * .5f;

            // Hidden until the first turn change sets it from the model's CanSuicide.
            _weaponName.transform.Find("Suicide container").gameObject.SetActive(false);

            Text[] texts = _weaponName.transform.Find("Name container").GetComponentsInChildren<Text>();
            // Every Text under the name container gets the same weapon name.
            foreach (Text t in texts)
            {
                t.text = _weaponCtrl.Model.Name;
            }
            _weaponName.SetActive(false);

            // Create the suicide cannon
            _suicideCannon = CreateWeapon<SuicideCannonCtrl>(TNBH.SuicideWeapon);
            _suicideCannon.name = "Suicide";
            // Reparenting overrides CreateWeapon's choice of the weapon container so that Suicide
            // can hide the container without hiding the cannon.
            _suicideCannon.transform.parent = transform;
            _suicideCannon.transform.localPosition = Vector3.zero;

            // Create the model
            _model = new Character(_name, _weaponCtrl.Model);
            _model.PropertyChanged += OnModelPropertyChanged;

            _sounds = Instantiate(_soundsPrefab);

            _animator.runtimeAnimatorController = _animatorController;
            _weaponContainer.gameObject.SetActive(false);
            _suicideCannon.gameObject.SetActive(false);
        }

        // Flip the character (facing the other side)
        public void Flip()
        {
            _flipped = true;
            // Turns the character half a turn around its y axis so it faces the other way.
            transform.rotation = Quaternion.Euler(transform.eulerAngles.x,
                                                  transform.eulerAngles.y - 180,
                                                  transform.eulerAngles.z);
        }

        // Create an instance of a given weapon
        private T CreateWeapon<T>(T prefab) where T : WeaponCtrl
        {
            // Each weapon is renamed, placed at the origin of the weapon container (or of the
            // character when there is none), coloured, set up and registered with the GameManager
            // before being returned.
            T weaponCtrl = Instantiate(prefab);
            weaponCtrl.name = "Weapon(Clone)";
            weaponCtrl.transform.parent = (_weaponContainer == null) ? transform : _weaponContainer;
            weaponCtrl.transform.localPosition = Vector3.zero;
            weaponCtrl.Color = _color;
            weaponCtrl.Setup();
            GameManager.instance.RegisterBehaviour(weaponCtrl.gameObject, true, true, true);
            return weaponCtrl;
        }

        // Kill the character when it tilts too much
        private void CheckRotation()
        {
            // Returning early for a dead character stops Die being called again every frame.
            if (_model.State == CharacterState.Dead)
                return;

            float angle = transform.localEulerAngles.z;
            // Maps the z angle into the range -180..180, for example 350 becomes -10 (alive) and
            // 340 becomes -20 (dies).
            angle = angle > 180 ? angle - 360 : angle;
            if (angle <= -20 || angle >= 20)
            {
                Die();
            }
        }

        // When the model change
        private void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Property names are compared through expressions so they follow the model's members.
            if (e.PropertyName == AbstractModel.GetPropertyName(() => _model.State))
            {
                UpdateAnimator(_model.State);
            }

            else if (e.PropertyName == AbstractModel.GetPropertyName(() => _model.IsTurn))
            {
                // The weapon and its name label are visible only during this character's turn.
                _weaponContainer.gameObject.SetActive(_model.IsTurn);
                _weaponName.SetActive(_model.IsTurn);

                _weaponName.transform.Find("Suicide container").gameObject.SetActive(_model.CanSuicide);
                // A turn that starts with the cannon still equipped first restores the default
                // weapon.
                if (_model.IsTurn && _weaponCtrl == _suicideCannon)
                {
                    GiveDefaultWeapon();
                }
                if (!_model.IsTurn)
                {
                    _weaponCtrl.Standby();
                }
            }
        }

        // Prepare the animator
        private void UpdateAnimator(CharacterState state)
        {
            // The Fire state is skipped because Fire sets its own animator trigger.
            if (state == CharacterState.Fire)
            {
                return;
            }

            float delay = 0;
            switch (state)
            {
                case CharacterState.Dance:
                case CharacterState.Afraid:
                case CharacterState.Angry:
                    // Idle moods start after a random delay of up to one second so characters do
                    // not animate in sync; other states use no delay.
                    delay = UnityEngine.Random.Range(0f, 1f);
                    break;
            }

            TimerUtil.instance.CreateDelay(delay, () =>
            {
                // Reads the model's state when the delay ends, not the argument, so a change
                // during the delay shows the newest state.
                _animator.SetInteger("State", (int)_model.State);
            });
        }

        private void OnCollisionEnter2D(Collision2D collision)
        {
            // A squared relative speed of 12 or more, that is about 3.46 units per second or
            // faster, is fatal.
            if (collision.relativeVelocity.sqrMagnitude >= 12)
            {
                Die();
            }
        }

        private void OnTriggerEnter2D(Collider2D collider)
        {
            // Only the first structure piece is kept; later triggers do not replace it.
            if (_connectedPlatform == null && collider.gameObject.GetComponent<StructureMaterialCtrl>() != null)
            {
                _connectedPlatform = collider.gameObject;
            }
        }

        private void OnTriggerExit2D(Collider2D collider)
        {
            if (_model.State != CharacterState.Suicide)
            {
                // Leaving the connected platform or any Boundary-tagged trigger kills the
                // character, except during a suicide.
                if (collider.gameObject == _connectedPlatform || collider.tag == "Boundary")
                {
                    Die();
                }
            }
        }
    }
}
