/*
 * Rocket that, when triggered, freezes in place, strips its own collider and visuals, and spawns a
 * fan of mini bullets that carry on from its velocity. After the split it acts as a shell: it
 * follows a live mini bullet's position and reports moving while any mini bullet still moves. It
 * also forwards its current flag to every mini bullet and lands its own model once each one has
 * landed, been destroyed or failed. Launch immediately asks for a trigger, and the split guard
 * lets it happen only once.
 */
using SOLLETRO;
using SOLLETRO.Model;
using SOLLETRO.Utils;
using SVGImporter;
using System;
using System.ComponentModel;
using System.Linq;
using TheNeighbourhood.GameModel;
using UnityEngine;

namespace TheNeighbourhood.GameLogic
{
    public class SplittableBulletCtrl : BulletCtrl
    {
        /// <summary>
        /// Around spreads the mini bullets evenly over 360 degrees; FollowDirection fans them 10
        /// degrees apart around the flight direction.
        /// </summary>
        private enum SpreadType
        {
            Around,
            FollowDirection
        };

        /// Bullet instantiated when rocket splits
        [SerializeField]
        private GameObject _miniRocket;

        /// Force applied to mini rockets
        [SerializeField]
        private float _miniRocketForce;

        [SerializeField]
        private int _amountOfMiniRockets;

        [SerializeField]
        private int _amountOfMiniRocketsBoosted;

        [SerializeField]
        private GameObject _childRenderer;

        [SerializeField]
        private GameObject _childParticles;

        /// Set to true to allow mini rockets to collide
        [SerializeField]
        private bool _miniBulletsCanCollide;

        [SerializeField]
        private SpreadType _spreadType;

        private bool _splitted = false;

        /// <summary>
        /// Counts mini bullets that reached a final state; compared with the array length to decide
        /// when the parent lands.
        /// </summary>
        private int _checkedMiniBullet = 0;

        private BulletCtrl[] _miniBullets;

        private bool _isCurrent;


        /// <summary>
        /// Mini bullet whose position the emptied shell copies each frame.
        /// </summary>
        private GameObject _miniBulletToFollow;

        public override bool IsCurrent { 
            set
            {
                _isCurrent = value;
                if (_miniBullets != null)
                {
                    foreach (var miniRocket in _miniBullets)
                    {
                        miniRocket.IsCurrent = value;
                    }
                }
            }
            get
            {
                return _isCurrent;
            }
        }

        public override bool IsMoving
        {
            get
            {
                if (_splitted)
                {
                    // _miniBullets is filled before _splitted becomes true, so the array exists on
                    // this branch.
                    var stillMoving = _miniBullets.Where((b) => b.IsMoving);
                    return stillMoving.Count() > 0;
                }
                else
                {
                    return base.IsMoving;
                }
            }
        }

        public override void VUpdate()
        {
            base.VUpdate();

            if (_splitted)
            {
                // A destroyed followed mini bullet compares equal to null, and the first mini
                // bullet still launched or landed takes over; with none left, the shell destroys
                // its own model.
                if (_miniBulletToFollow != null)
                {
                    transform.position = _miniBulletToFollow.transform.position;
                }
                else
                {
                    var moving = _miniBullets.Where((b) => b.Model.State == BulletState.Launched || b.Model.State == BulletState.Landed).ToArray();
                    if(moving.Length > 0)
                    {
                        _miniBulletToFollow = moving.First().gameObject;
                    }
                    else
                    {
                        _model.Destroy();
                    }
                }
            }
        }

        public override void Trigger()
        {
            base.Trigger();
            if (!_splitted)
            {
                LaunchSpreadMiniRockets();
            }
        }

        protected override void VOnLaunched()
        {
            base.VOnLaunched();
            OnTriggerNeeded();
        }

        private void LaunchSpreadMiniRockets()
        {
            // Keeps a second trigger, or an already destroyed rocket, from spawning more mini
            // bullets.
            if(_splitted || _model.State == BulletState.Destroyed)
            {
                return;
            }
            var nbMiniRockets = _model.Boosted ? _amountOfMiniRocketsBoosted : _amountOfMiniRockets;
            float angleBullets = 10f;
            if (_spreadType == SpreadType.Around)
            {
                angleBullets = 360f / nbMiniRockets;
            }
            // Velocity is saved before the body is frozen, because the mini bullets take their
            // direction from it.
            var velocity = Body.velocity;
            Body.isKinematic = true;
            Body.velocity = Vector2.zero;
            Body.angularVelocity = 0;

            Destroy(GetComponent<Collider2D>());
            Destroy(GetComponent<SVGRenderer>());
            Destroy(GetComponent<TrailRenderer>());

            if (_childParticles != null) Destroy(_childParticles);
            if (_childRenderer != null) Destroy(_childRenderer);

            Instantiate(_explosionParticles, transform.position, transform.rotation);

            _miniBullets = new BulletCtrl[nbMiniRockets];
            for (var i = 0; i < nbMiniRockets; ++i)
            {
                // Angles are centred on zero: 3 rockets 10 degrees apart give -10, 0 and 10; 4
                // rockets with Around get 90-degree steps at -135, -45, 45 and 135.
                float angle = -((nbMiniRockets / 2f) * angleBullets) + i * angleBullets + (angleBullets / 2f);
                _miniBullets[i] = CreateMiniBullet(angle, velocity);
            }
            _miniBulletToFollow = _miniBullets[0].gameObject;

            // Mini bullets are moved to the bullet layer 0.25 seconds after spawning rather than
            // at the shared spawn point; the loop stops at the first null entry.
            if (_miniBulletsCanCollide)
            {
                TimerUtil.instance.CreateDelay(0.25f, () =>
                {
                    foreach (var mB in _miniBullets)
                    {
                        if (mB == null)
                        {
                            return;
                        }
                        mB.gameObject.layer = Layer.BULLET;
                    }
                });
            }

            _splitted = true;
            _explode = false;

            _status.SetActive(false);
            Destroy(_boostedParticlesInstantiated);
            SoundManager.CreateSound(_explosionClip, TNBH.EffectsMixerGroup);

        }
        private BulletCtrl CreateMiniBullet(float angleOffset, Vector2 velocity)
        {
            //Creating a mini rocket
            GameObject miniRocketObject = Instantiate(_miniRocket, new Vector2(transform.position.x, transform.position.y), transform.rotation);
            BulletCtrl miniRocketCtrl = miniRocketObject.GetComponent<BulletCtrl>();

            //Rotating the object to make sure the mini rocket is in the right orientation
            float bulletAngleZ = Mathf.Atan2(velocity.y, velocity.x) * Mathf.Rad2Deg;
            miniRocketCtrl.transform.rotation = Quaternion.AngleAxis(bulletAngleZ, Vector3.forward);

            // register the new bullet to SOLLETRO Game Manager
            GameManager.instance.RegisterBehaviour(miniRocketCtrl, true, true);
            // Setup, the launched state and the event subscription come before the velocity is
            // set; the handler counts this bullet toward landing the parent.
            miniRocketCtrl.VSetupBullet();
            miniRocketCtrl.Model.State = BulletState.Launched;
            miniRocketCtrl.Model.PropertyChanged += OnMiniRocketPropertyChanged;
            miniRocketCtrl.IsCurrent = true;
            miniRocketCtrl.EnableColliders();
            
            // Direction is the parent's normalised velocity rotated by the offset, mirrored when
            // flying left so the fan stays symmetric, then scaled by _miniRocketForce; Mathf.Sign
            // treats a zero x as positive.
            miniRocketCtrl.Body.velocity = Quaternion.Euler(new Vector3(0, 0, angleOffset * Mathf.Sign(velocity.x))) * velocity.normalized * _miniRocketForce;
            
            return miniRocketCtrl;
        }
        private void OnMiniRocketPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var model = (Bullet)sender;
            // Only state changes matter; a final state unsubscribes first, so each mini bullet is
            // counted once.
            if (e.PropertyName == AbstractModel.GetPropertyName<BulletState>(() => model.State)) {
                if (model.State == BulletState.Landed || model.State == BulletState.Destroyed || model.State == BulletState.Failed) {
                    model.PropertyChanged -= OnMiniRocketPropertyChanged;
                    _checkedMiniBullet++;
                    if (_checkedMiniBullet >= _miniBullets.Length) {
                        _model.Land();
                    }
                }
            }
        }
    }
}
