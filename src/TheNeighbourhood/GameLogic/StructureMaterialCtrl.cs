/*
 * Controls one physical piece of a structure. Setup looks up the piece's MaterialType in
 * MaterialsProperties, creates a StructureMaterial model from it, and copies mass, drag and joint
 * settings onto the Rigidbody2D and FixedJoint2D components. Collisions turn impact force into
 * damage on the model. The model's state changes come back through PropertyChanged: a damaged
 * state swaps in a damaged sprite, and a destroyed state tears down the physics and renderers and
 * plays a sound and a particle burst. Leaving the game zone applies maximal damage.
 */
using System.ComponentModel;
using System.Linq.Expressions;
using SOLLETRO;
using SOLLETRO.Model;
using SOLLETRO.Utils;
using SVGImporter;
using TheNeighbourhood.GameModel;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace TheNeighbourhood.GameLogic
{
    public class StructureMaterialCtrl : DynamicObject, IModelCtrl, IGenerated
    {
        [SerializeField]
        private MaterialType _materialType;

        /// <summary>
        /// When false, the joints get a fixed break force of 8000 instead of the material's value.
        /// </summary>
        [SerializeField]
        private bool _applyMetaOnJoints = true;

        protected StructureMaterial _model;

        private Rigidbody2D _body;
        private ParticleSystem _particleSystemPrefab;
        private AudioClip[] _destroyClips;
        private SVGRenderer _renderer;
        private FixedJoint2D[] _joints;
        /// <summary>
        /// World position at setup, which IsMoving compares against.
        /// </summary>
        private Vector3 _initalPosition;

        public StructureMaterial Model
        {
            get { return _model; }
        }

        public MaterialType MaterialType
        {
            get { return _materialType; }
        }

        /// <summary>
        /// True only for a piece that is not destroyed, whose speed is above
        /// TNBH.MovementThreshold, and which is still within 80 units of where it started. Pieces
        /// that have flown far off therefore no longer count as moving.
        /// </summary>
        public bool IsMoving
        {
            get
            {
                return _model.State != StructureMaterialState.Destroyed && _body != null && _body.velocity.magnitude > TNBH.MovementThreshold && (Vector3.Distance(transform.position, _initalPosition) <= 80);
            }
        }

        /// <summary>
        /// Unhooks the model handler so the model no longer calls back into a destroyed component.
        /// </summary>
        private void OnDestroy()
        {
            if (_model != null)
            {
                _model.PropertyChanged -= OnModelPropertyChanged;
            }
        }

        public void Setup()
        {
            VSetupMaterial();
        }

        public AbstractModel GetModel()
        {
            return _model;
        }

        public void DestroyMaterial()
        {
            _model.Destroy();
        }

        /// <summary>
        /// An unknown material type only logs a warning. In that case no model, body or clips are
        /// set, and the joint settings are left as they are.
        /// </summary>
        protected virtual void VSetupMaterial()
        {
            MaterialsProperties.MaterialMeta materialMeta = MaterialsProperties.GetPropertiesOf(_materialType);

            if (materialMeta != null)
            {
                _model = new StructureMaterial(materialMeta.Mass, materialMeta.AngularDrag, materialMeta.LinearDrag, materialMeta.HitPoints, materialMeta.IsInvulnerable);

                _model.PropertyChanged += OnModelPropertyChanged;
                _renderer = GetComponent<SVGRenderer>();
                _body = GetComponent<Rigidbody2D>();
                _body.mass = materialMeta.Mass;
                _body.angularDrag = materialMeta.AngularDrag;
                _body.drag = materialMeta.LinearDrag;
                _particleSystemPrefab = materialMeta.ParticleSystem;
                _destroyClips = materialMeta.DestroyClips;
                _initalPosition = transform.position;

                if (materialMeta.ParticleSystemPermanent != null)
                {
                    // The permanent particle effect is parented at the piece's centre so it
                    // follows the piece.
                    Transform t = Instantiate(materialMeta.ParticleSystemPermanent);
                    t.parent = transform;
                    t.localPosition = Vector3.zero;
                }
            }
            else
            {
                SOLLETROLogger.Warning($"No material found for type {_materialType}.", this);
            }

            _joints = GetComponents<FixedJoint2D>();

            if (materialMeta != null)
            {
                foreach (var joint in _joints)
                {
                    joint.frequency = materialMeta.JointsFrequency;
                    joint.breakForce = _applyMetaOnJoints ? materialMeta.JointsBreakForce : 8000;
                    joint.dampingRatio = materialMeta.JointsDampingRatio;
                }
            }
        }

        /// <summary>
        /// Strips the piece of its joints, body, colliders and renderers, including child SVG
        /// renderers and particle systems, but leaves the GameObject in place. The sound and the
        /// new particle burst are created after the particle systems are collected, so the new
        /// burst is not among those removed.
        /// </summary>
        private void Destroy()
        {
            foreach (var joint in _joints)
            {
                Destroy(joint);
            }

            Destroy(_body);
            Destroy(GetComponent<SVGCollider2D>());
            Destroy(GetComponent<Collider2D>());
            Destroy(GetComponent<SpriteRenderer>());

            SVGRenderer[] svgRenderers = GetComponentsInChildren<SVGRenderer>();

            foreach (var svgRenderer in svgRenderers)
            {
                Destroy(svgRenderer);
            }

            var particles = GetComponentsInChildren<ParticleSystem>();

            foreach (var particleSystem in particles)
            {
                Destroy(particleSystem);
            }
            
            CreateSound(_destroyClips);
            PlayParticles();
        }

        protected override void VOnGameZoneExit()
        {
            base.VOnGameZoneExit();

            _model.TakeDamages(int.MaxValue);
        }

        /// <summary>
        /// Exploding bullets and objects tagged Dynamic cause no damage here. The impact uses this
        /// piece's mass and last velocity, unless the other object has both a Rigidbody2D and a
        /// DynamicObject and moves faster, in which case its velocity and mass are used. Only the
        /// first contact normal counts, and the rounded force must exceed 2: a force of 2.4 rounds
        /// to 2 and does nothing, while 2.6 rounds to 3 and deals damage.
        /// </summary>
        protected virtual void OnCollisionEnter2D(Collision2D collision)
        {
            if (_model == null)
            {
                return;
            }

            var mass = _body.mass;
            var lastVelocity = LastVelocity;
            Rigidbody2D collisionBody = collision.gameObject.GetComponent<Rigidbody2D>();
            DynamicObject dynamicObject = collision.gameObject.GetComponent<DynamicObject>();
            BulletCtrl bulletCtrl = collision.gameObject.GetComponent<BulletCtrl>();

            if (bulletCtrl == null || !bulletCtrl.DoesExplode)
            {
                if (collision.gameObject.tag != "Dynamic")
                {
                    if (collisionBody != null && dynamicObject != null)
                    {
                        if (dynamicObject.LastVelocity.magnitude > lastVelocity.magnitude)
                        {
                            lastVelocity = dynamicObject.LastVelocity;
                            mass = collisionBody.mass;
                        }
                    }

                    int hits = 0;

                    if (collision.contacts.Length > 0)
                    {
                        hits = Mathf.RoundToInt(GetForceImpact(collision.contacts[0].normal, lastVelocity, mass));
                    }

                    if (hits > 2)
                    {
                        // The damage the model actually took is passed on to the model of a
                        // hitting bullet.
                        int damages = _model.TakeDamages(hits);

                        if (_model.State == StructureMaterialState.Destroyed)
                        {
                            // A non-exploding bullet that destroyed the piece has its transform
                            // reset through VResetTransform.
                            if (bulletCtrl != null && dynamicObject != null && !bulletCtrl.DoesExplode)
                            {
                                dynamicObject.VResetTransform();
                            }
                        }

                        if (bulletCtrl != null)
                        {
                            bulletCtrl.Model.TakeDamages(damages);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Plays one clip picked at random, and plays nothing for an empty array.
        /// </summary>
        private void CreateSound(AudioClip[] clips)
        {
            if (clips.Length > 0)
            {
                SoundManager.CreateSound(clips[Random.Range(0, _destroyClips.Length)], TNBH.MaterialsMixerGroup);
            }
        }

        private void PlayParticles()
        {
            if (_particleSystemPrefab == null)
            {
                return;
            }

            ParticleSystem particles = Instantiate(_particleSystemPrefab);
            particles.transform.parent = transform;
            particles.transform.localPosition = Vector3.zero;
            particles.transform.localScale = Vector3.one;
            particles.Play();

            // The burst object is destroyed after 6 seconds; the null check covers the case where
            // it was already destroyed, for example along with the piece.
            TimerUtil.instance.CreateDelay(6f, () => { if (particles != null) Destroy(particles.gameObject); });


        }

        /// <summary>
        /// Reacts only to State changes. In the Damaged state the SVG is replaced by the resource
        /// named after the current asset plus "-damaged", so "wall" becomes "wall-damaged".
        /// </summary>
        private void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == AbstractModel.GetPropertyName<StructureMaterialState>(() => _model.State))
            {
                switch (_model.State)
                {
                    case StructureMaterialState.Destroyed:
                        Destroy();
                        break;
                    case StructureMaterialState.Damaged:
                        if (_renderer != null)
                        {
                            string id = _renderer.vectorGraphics.name + "-damaged";
                            SVGAsset svgAsset = Resources.Load<SVGAsset>(id);
                            _renderer.vectorGraphics = svgAsset;
                        }
                        break;
                }
            }
        }
    }
}
