/*
 * Bullet that turns into a hovering patroller: the first trigger after launch lands its model,
 * turns off gravity and paces left and right while holding a mini bullet beneath it. Each later
 * trigger drops the held mini bullet and spawns the next one, up to a trigger budget shown in the
 * status text. After the last drop, or on touching ground, it gives up physics and glides back to
 * its launch point. It then runs the destroyed hook, which is held back while it returns.
 */
using UnityEngine;
using UnityEngine.UI;
using TheNeighbourhood.GameModel;
using SOLLETRO.Utils;
using SOLLETRO;

namespace TheNeighbourhood.GameLogic
{
    public class TwinBabBulletCtrl : BulletCtrl
    {
        [SerializeField]
        private int _patrolSpeed;

        [SerializeField]
        private float _patrolDistance;

        [SerializeField]
        private int _life;

        [SerializeField]
        private BulletCtrl _miniBulletPrefab;

        [SerializeField]
        private GameObject _miniBulletSpawnPoint;

        [SerializeField]
        private int _maxTriggers;

        [SerializeField]
        private AudioSource _flyAudio;

        public int MaxTriggers {
            get {
                return _maxTriggers;
            }
        }

        private int _nbTriggers;
        private bool _isPatrolling = false;
        private const float DISTANCE = 45f;

        private Vector2 _launchedPosition;

        private Vector3 _patrolLeftP;
        private Vector3 _patrolRightP;

        private float _patrolDirection;

        private BulletCtrl _miniBulletAimed;

        /// <summary>
        /// Set by EnableColliders instead of enabling anything; gates the trigger-based material
        /// destruction and turning.
        /// </summary>
        private bool _collisionEnabled = false;

        private bool _isGoingBack = false;

        /// <summary>
        /// Status text read at wake and used as a format string whose {0} receives the remaining
        /// drops.
        /// </summary>
        private string _baseText;

        public override void VAwake()
        {
            base.VAwake();
            _baseText = _status.GetComponentInChildren<Text>().text;
            UpdateText(false);
        }

        public override void VFixedUpdate()
        {
            base.VFixedUpdate();
            if (_isPatrolling)
            {
                Patrol();
            }
            if (_isGoingBack)
            {
                // Lerping by 3 times the frame time covers a fixed share of the remaining distance
                // each step, so the glide slows near the target. Within 0.1 units the flag is
                // cleared first, so VOnDestroyed reaches the base.
                transform.position = Vector3.Lerp(transform.position, _launchedPosition, 3 * Time.deltaTime);
                if(Vector3.Distance(transform.position, _launchedPosition) < 0.1)
                {
                    _isGoingBack = false;
                    VOnDestroyed();
                }
            }
        }

        public override void Boost()
        {
            base.Boost();
            _maxTriggers = 8;
        }

        public override void Trigger ()
		{
            // While patrolling and under budget, a trigger drops a mini bullet; otherwise it tries
            // to start patrolling, which does nothing unless the model is still launched.
            if (_isPatrolling && _nbTriggers < _maxTriggers)
            {
                base.Trigger();
                _nbTriggers++;
                DropMiniBullet();
                UpdateText(true);
            }
            else if(!_isGoingBack)
            {
                StartPatrolling();   
            }
        }

        public override void EnableColliders()
        {
            _collisionEnabled = true;
        }

        public void OnTriggerEnter2D(Collider2D obj)
		{   

            var material = obj.gameObject.GetComponent<StructureMaterialCtrl>();
            if (_collisionEnabled && material != null)
            {
                // Light materials are destroyed on contact, and the bullet passes on without
                // turning.
                if (material.MaterialType == MaterialType.None || material.MaterialType == MaterialType.Flowers || material.MaterialType == MaterialType.Furniture )
				{
                    VResetTransform();
                    material.DestroyMaterial();
                    return;
				}
			}
			if (obj.tag == "Ground")
			{
				GoBack();

			}
            else if (obj.tag != "Team zone" && _collisionEnabled)
			{
                // Any other contact except a team zone may reverse the patrol.
                Turn(obj.transform);
			}
          
          
        }

        protected override bool OnCollisionEnter2D(Collision2D collision)
		{
            bool result = base.OnCollisionEnter2D(collision);
            // Ground ends the flight whatever the base decided, and is reported as unhandled.
            if (collision.gameObject.tag == "Ground")
            {
                GoBack();
                result = false;
            }
            return result;
        }

        protected override void VOnLaunched()
        {
            base.VOnLaunched();
            _launchedPosition = transform.position;
            OnTriggerNeeded();
        }
        protected override void VOnDestroyed()
        {
            if (!_isGoingBack)
            {
                base.VOnDestroyed();
            }
        }

        private void Turn (Transform other)
		{
            if(!_isPatrolling) { 
                StartPatrolling();
            }
            // Turns only when the obstacle lies ahead in the patrol direction; the new window
            // starts at the current position and reaches _patrolDistance away from the obstacle.
            Vector3 projection = (other.position - transform.position);
            float sign = Mathf.Sign(projection.x);
            if (_patrolDirection == sign)
			{
                _patrolDirection *= -1;
                if (sign > 0)
                {
                    _patrolRightP = transform.position;
                    _patrolLeftP = transform.position + (Vector3.left * _patrolDistance);
                }
                else
                {
                    _patrolRightP = transform.position + (Vector3.right * _patrolDistance);
                    _patrolLeftP = transform.position;
                }
            }
        }


        private void StartPatrolling ()
		{
            if (_model.State == BulletState.Launched && !_isPatrolling)
			{
                _model.Land();
                UpdateText(true);
                _isPatrolling = true;
                _patrolDirection = Mathf.Sign(Body.velocity.x);
                // The window is _patrolDistance wide, shifted a quarter of it toward the travel
                // direction: at x 0 with distance 10, moving right gives -2.5 to 7.5.
                _patrolLeftP = transform.position + (Vector3.left * _patrolDistance / 2) + new Vector3(_patrolDirection, 0) * _patrolDistance * 0.25f;
                _patrolRightP = transform.position + (Vector3.right * _patrolDistance / 2) + new Vector3(_patrolDirection, 0) * _patrolDistance * 0.25f;
                Body.gravityScale = 0;
                SpawnMiniBullet();
            }
        }

        private void Patrol ()
		{
            // Direction flips once the bullet is at or past the end point it is heading for.
            if(_patrolDirection > 0)
			{
                if ((_patrolRightP - transform.position).x <= 0)
				{
                    _patrolDirection *= -1;
				}
			}
            if (_patrolDirection < 0)
            {
                if ((_patrolLeftP - transform.position).x >= 0)
                {
                    _patrolDirection *= -1;
                }
            }


            Vector3 newRot = transform.eulerAngles;
            float currentZ = transform.eulerAngles.z;
            float destZ = 0;
            // Rotation eases back to level at 10 times the frame time.
            newRot.z = Mathf.LerpAngle(currentZ, destZ, Time.deltaTime * 10);
            transform.eulerAngles = newRot;


            // Speed scales with the fixed step: _patrolSpeed 300 at 0.02 seconds gives 6 units per
            // second.
            Vector3 speed = new Vector3(_patrolDirection * _patrolSpeed * Time.fixedDeltaTime, 0, 0);
            Body.velocity = speed;
            Body.angularVelocity = LastAngularVelocity;
        }

        private void SpawnMiniBullet() { 
            // The held mini bullet is rotated 90 degrees from the parent's heading, parented so it
            // travels along, and kept kinematic with a trigger collider until it is dropped.
            _miniBulletAimed = Instantiate(_miniBulletPrefab, _miniBulletSpawnPoint.transform.position, Quaternion.Euler(transform.rotation.eulerAngles.x, transform.rotation.eulerAngles.y, transform.rotation.eulerAngles.z - 90));
            _miniBulletAimed.transform.parent = transform;

            GameManager.instance.RegisterBehaviour(_miniBulletAimed, true, true);
            _miniBulletAimed.VSetupBullet();
            _miniBulletAimed.Model.State = BulletState.Ready;
            _miniBulletAimed.IsCurrent = true;
            _miniBulletAimed.Body.isKinematic = true;
            _miniBulletAimed.GetComponent<Collider2D>().isTrigger = true;
            _miniBulletAimed.BulletExploded += OnMiniBulletExplodedHandler;
        }
        private void OnMiniBulletExplodedHandler(object sender, System.EventArgs e)
        {
            var miniBullet = (BulletCtrl)sender;
            miniBullet.BulletExploded -= OnMiniBulletExplodedHandler;
            // Only the currently held mini bullet causes a drop; other senders are just
            // unsubscribed.
            if (miniBullet == _miniBulletAimed)
            {
                Trigger();
            }
        }

        private void DropMiniBullet()
        {
            // Trigger has already incremented _nbTriggers, so the check below decides whether a
            // next mini bullet is needed. The dropped one falls straight down at 20 units per
            // second.
            _miniBulletAimed.Model.State = BulletState.Launched;
            _miniBulletAimed.GetComponent<Collider2D>().isTrigger = false;
            _miniBulletAimed.transform.parent = null;
            _miniBulletAimed.Body.isKinematic = false;
            _miniBulletAimed.IsCurrent = true;
            _miniBulletAimed.Body.velocity = new Vector2(0, -20);
            if (_nbTriggers < _maxTriggers)
            {
                SpawnMiniBullet();
            }
            else
            {
                TimerUtil.instance.CreateDelay(0.25f, () => {
                    GoBack();
                });
            }
        }

        private void GoBack ()
		{
            // Physics and colliders are turned off so nothing disturbs the glide back in
            // VFixedUpdate; patrolling stops and the status is hidden.
            if(_model.State != BulletState.Destroyed) { 
                Body.isKinematic = true;
                Body.simulated = false;
                DisableColliders();
                _isGoingBack = true;
                _isPatrolling = false;
                _status.SetActive(false);
                transform.eulerAngles = new Vector3(0, 0, 0);
            }
        }
        private void UpdateText(bool showCount)
        {
            // With a budget of 5 and 2 drops used, the base text is filled with 3; before
            // patrolling it shows a tap prompt.
            _status.GetComponentInChildren<Text>().text = showCount ? string.Format(_baseText, _maxTriggers - _nbTriggers) : "Tap!!!";
        }
    }
}
