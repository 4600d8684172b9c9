/*
 * Models one material of a structure. Mass and drag values are fixed at construction, while hit
 * points drop through TakeDamages and State is recomputed from the share of initial hit points
 * left. The parameterless constructor leaves every number at zero and only sets State to
 * Undamaged.
 */
using SOLLETRO.Model;

namespace TheNeighbourhood.GameModel
{
	public class StructureMaterial : AbstractModel
    {
        #region Private Fields
        private StructureMaterialState _state;
        private float _mass;
        private float _angularDrag;
        private float _linearDrag;
        private int _hitPoints;
        /// <summary>
        /// Baseline for the damage ratio. It is set once, and the HitPoints setter does not change
        /// it.
        /// </summary>
        private int _initialHitPoints;
        private bool _isInvulnerable;
        #endregion

        #region Constructor
        public StructureMaterial()
        {
            _state = StructureMaterialState.Undamaged;
        }

        public StructureMaterial(float mass, float angularDrag, float linearDrag, int hitPoints, bool isInvulnerable)
            : this()
        {
            _mass = mass;
            _angularDrag = angularDrag;
            _linearDrag = linearDrag;
            _hitPoints = hitPoints;
            _initialHitPoints = hitPoints;
            _isInvulnerable = isInvulnerable;
        }
        #endregion

        #region Public properties
        public StructureMaterialState State
        {
            get { return _state; }
            set { SetField(ref _state, value, () => State); }
        }
        public float Mass
        {
            get { return _mass; }
        }
        public float AngularDrag
        {
            get { return _angularDrag; }
        }
        public float LinearDrag
        {
            get { return _linearDrag; }
        }
        public int HitPoints
        {
            get { return _hitPoints; }
            set { SetField(ref _hitPoints, value, () => HitPoints); }
        }
        public bool IsInvulnerable
        {
            get { return _isInvulnerable; }
            set { SetField(ref _isInvulnerable, value, () => IsInvulnerable); }
        }
        #endregion
        #region Public methods
        /// <summary>
        /// Clamps the hit to the hit points left, subtracts it, and returns the amount actually
        /// applied. A ratio of 0.6 or more is Good, between 0 and 0.6 is Damaged, and 0 or below is
        /// Destroyed. Example with 100 initial: 30 leaves 70 (0.7, Good), another 30 leaves 40
        /// (0.4, Damaged), then 50 is clamped to 40, which returns 40 and gives Destroyed.
        /// IsInvulnerable is not checked here.
        /// </summary>
        public int TakeDamages(int amount)
        {
            amount = (amount > HitPoints) ? HitPoints : amount;
            if (HitPoints > 0)
                HitPoints -= amount;

            // With zero initial hit points this ratio is NaN, so both ratio tests fail and
            // Destroyed comes from the hit-point test.
            var damageRatio = (float)_hitPoints / _initialHitPoints;

            if (damageRatio >= 0.6f && _state != StructureMaterialState.Good)
            {
                State = StructureMaterialState.Good;
            }
            if (damageRatio < 0.6f && damageRatio > 0.0f && _state != StructureMaterialState.Damaged)
            {
                State = StructureMaterialState.Damaged;
            }
            else if (_hitPoints <= 0 && State != StructureMaterialState.Destroyed)
            {
                State = StructureMaterialState.Destroyed;
            }
            return amount;
        }

        /// <summary>
        /// Sets Destroyed without changing hit points.
        /// </summary>
        public void Destroy()
        {
            State = StructureMaterialState.Destroyed;
        }
        #endregion
    }
}
