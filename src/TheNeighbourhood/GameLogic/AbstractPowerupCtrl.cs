/*
 * Base class for collectable powerups. It builds a Powerup model from the serialized settings on
 * wake. When the current bullet hits it, it asks the model to activate for the current team; only
 * if the model agrees does it run the subclass's Activate with that team. After activation,
 * VActive counts the model's duration down by one per call and VDeactivate hands off to the model;
 * subclasses extend both. When the object leaves the game zone, its physics body and colliders are
 * removed.
 */
using UnityEngine;
using SOLLETRO;
using SOLLETRO.Model;
using System.Linq.Expressions;
using TheNeighbourhood.GameModel;

namespace TheNeighbourhood.GameLogic
{
    using GameModel;

    public abstract class AbstractPowerupCtrl : DynamicObject, IModelCtrl
    {
        [SerializeField] protected string _identifier;
        [SerializeField] protected string _name;
        [SerializeField] protected bool _blockTurnEnd;
        [SerializeField] protected bool _canStack;
        [SerializeField] private bool _isDangerous;
        [SerializeField] protected int _duration;
        [SerializeField] protected PowerupType _type;
        protected Powerup _model;

        protected TeamCtrl _teamCtrl;
     
        public bool IsDangerous { get { return _isDangerous; } }

        /// <summary>
        /// The model is created here, so GetModel and HandleActivation return null-backed results
        /// if called before wake.
        /// </summary>
        public override void VAwake()
        {
            base.VAwake();
            VSetup();
        }

        public abstract void Activate(TeamCtrl teamCtrl);

        protected override void VOnGameZoneExit()
        {
            base.VOnGameZoneExit();
            // Stripping the body and every collider stops a powerup that left the zone from
            // falling further or being hit again.
            Destroy(gameObject.GetComponent<Rigidbody2D>());

            var colliders = gameObject.GetComponents<Collider2D>();
            foreach (Collider2D c in colliders)
            {
                Destroy(c);
            }
        }

        private float GetForceImpact(Vector2 normal, Vector3 relativeVelocity, float mass)
        {
            return Mathf.Abs(Vector3.Dot(normal, relativeVelocity) * mass);
        }

        public virtual void VSetup()
        {
            _model = new Powerup(_identifier, _blockTurnEnd, _duration, _type, _canStack, _name);
        }

        public AbstractModel GetModel()
        {
            return _model;
        }

        /// <summary>
        /// Returns true whenever the current bullet hits, even when the model refuses activation;
        /// callers treat true as "the powerup was consumed".
        /// </summary>
        public bool HandleActivation(GameObject other)
        {
            BulletCtrl bullet = other.GetComponentInParent<BulletCtrl>();
            if (other.CompareTag("Bullet") && bullet.IsCurrent)
            {
                // _teamCtrl is only recorded when the model accepts, so subclasses that read it
                // later see the team that actually collected the powerup.
                if (_model.Activate(RoundCtrl.CurrentTeamCtrl.Model))
                {
                    _teamCtrl = RoundCtrl.CurrentTeamCtrl;
                    Activate(_teamCtrl);
                }
                return true;
            }
            return false;
        }

        public virtual void VActive()
        {
            // Each call removes one from the remaining duration.
            _model.Duration--;
        }

        public virtual void VDeactivate()
        {
            _model.Deactivate();
        }
    }
}
