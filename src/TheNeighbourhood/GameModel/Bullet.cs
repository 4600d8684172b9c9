/*
 * Holds a bullet's state and physics settings as a change-notifying model, with transitions
 * between Ready, Launched, Landed, Failed and Destroyed. Property setters go through SetField, so
 * each change raises a notification, and the transition methods set State through that setter.
 */
using SOLLETRO.Model;

namespace TheNeighbourhood.GameModel
{
    public class Bullet : AbstractModel
    {
        private BulletState _state;
        private float _mass;
        private float _maxBounces;
        private float _timeToLive;
        private float _bounciness;
        private float _friction;
        private float _explosionForce;
        private int _hitPoints;
        private float _radius;
        private int _bounces;
        private bool _boosted;

        /// <summary>
        /// A default-built bullet starts Launched; the full constructor chains here and then
        /// overrides the state to Ready.
        /// </summary>
        public Bullet()
        {
            _state = BulletState.Launched;
        }

        public Bullet( float mass, float maxBounces, float timeToLive, float bounciness, float friction, float explosionForce, float radius, int hitPoints ) : this()
        {
            _bounces = 0;
            _mass = mass;
            _maxBounces = maxBounces;
            _timeToLive = timeToLive;
            _bounciness = bounciness;
            _friction = friction;
            _explosionForce = explosionForce;
            _radius = radius;
            _state = BulletState.Ready;
            _hitPoints = hitPoints;
        }

        public BulletState State { get { return _state; } set { SetField( ref _state, value, () => this.State ); } }
        public float Mass { get { return _mass; } set { SetField( ref _mass, value, () => this.Mass ); } }
        public float MaxBounces { get { return _maxBounces; } set { SetField( ref _maxBounces, value, () => this.MaxBounces ); } }
        public float TimeToLive { get { return _timeToLive; } set { SetField( ref _timeToLive, value, () => this.TimeToLive ); } }
        public float Bounciness { get { return _bounciness; } set { SetField( ref _bounciness, value, () => this.Bounciness ); } }
        public int HitPoints { get { return _hitPoints; } set { SetField( ref _hitPoints, value, () => this.HitPoints ); } }
        public float Friction { get { return _friction; } set { SetField( ref _friction, value, () => this.Friction ); } }
        /// <summary>
        /// A TimeToLive of zero or less means the bullet never expires.
        /// </summary>
        public bool Expires { get { return TimeToLive > 0; } }
        public int Bounces { get { return _bounces; } set { SetField( ref _bounces, value, () => this.Bounces ); } }
        public float Radius { get { return _radius; } set { SetField( ref _radius, value, () => this.Radius ); } }
        public float ExplosionForce { get { return _explosionForce; } set { SetField( ref _explosionForce, value, () => this.ExplosionForce ); } }

        public bool Boosted { get { return _boosted; } set { SetField( ref _boosted, value, () => this.Boosted ); } }

        public void Launch()
        {
            State = BulletState.Launched;
        }

        /// <summary>
        /// Destroy, Discharge, Land and Fail always return true.
        /// </summary>
        public bool Destroy()
        {
            State = BulletState.Destroyed;
            return true;
        }

        public bool Discharge()
        {
            State = BulletState.Ready;
            return true;
        }

        public bool Land()
        {
            State = BulletState.Landed;
            return true;
        }
        
        // Returns true if bullet should be destroyed
        public bool Bounce()
        {
            // This increments the field directly, so it raises no Bounces change notification. A
            // negative MaxBounces means unlimited; with MaxBounces 2 the third bounce returns
            // true, and with 0 the first one does.
            _bounces++;
            
            return _maxBounces >= 0 && _bounces > _maxBounces;
        }
        
        public void TakeDamages( int amount )
        {
            // The subtraction goes through the property, so the new hit points are notified. The
            // Destroyed state is set only once, even if damage keeps coming.
            HitPoints -= amount;

            if ( HitPoints <= 0 && State != BulletState.Destroyed )
            {
                State = BulletState.Destroyed;
            }
        }
        
        public bool Fail()
        {
            State = BulletState.Failed;
            return true;
        }
    }
}
