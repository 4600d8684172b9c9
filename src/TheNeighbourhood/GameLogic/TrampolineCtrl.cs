using SOLLETRO;
using SOLLETRO.Utils;
using UnityEngine;

namespace TheNeighbourhood.GameLogic
{
    /// <summary>
    /// Moving trampoline that patrols between its configuration's points, starting at the first one
    /// and turned to face along the path. Config must be assigned before VAwake; otherwise the
    /// trampoline stays idle. Bullets that collide are sent off perpendicular to the trampoline's
    /// facing at the speed recorded before impact, with the boing sound and animation. Bullets
    /// entering its trigger while able to do damage are destroyed.
    /// </summary>
    public class TrampolineCtrl : GameBehaviour
    {
		#region Exposed fields Fields
		[SerializeField] private AudioSource _boing;
		[SerializeField] private Animator _animator;
		#endregion
		
		#region Properties
		public TrampolineConfigurator Config { get; set; }
		#endregion

		#region Fields
		private const float SPEED = 20;
		private const float THRESHOLD = .25f;

		private int _pointer;
		private Vector3 _target;
		private bool _initialized;
		#endregion

		#region Update Flow
		public override void VAwake()
		{
			base.VAwake();

			_initialized = false;
			if(Config != null)
			{
				_pointer = 0;
				// An index error in the configuration is only logged and leaves _initialized
				// false, so VFixedUpdate does nothing.
				try
				{
					transform.position = Config.Points[0].position;
					_target = GetNextTarget();

					// Set the good orientation
					var euler = transform.eulerAngles;
					var dir = (Vector2)(_target - transform.position);
					var signY = Mathf.Sign(_target.y - transform.position.y);
					var signX = Mathf.Sign(_target.x - transform.position.x);
					// Angle of the path from the x axis, signed by the vertical direction; for a
					// direction (3,4) it is about 53 degrees, and 180 is added when the target
					// lies to the left.
					euler.z = Vector2.Angle(Vector2.right, dir) * signY;
					if(signX < 0)
					{
						euler.z += 180;
					}
					transform.eulerAngles = euler;
					_initialized = true;
				}
				catch(System.IndexOutOfRangeException)
				{
					SOLLETROLogger.Warning("At least 2 points in the configuration.", this);	
				}
			}
		}

		public override void VFixedUpdate()
		{
			base.VFixedUpdate();
		
			// Do nothing if it's not initialized (or has a error in the configuration)
			if(!_initialized)
			{
				return;
			}

			var pos = transform.position;
			// Lerp toward a point one unit ahead with t = fixedDeltaTime × 20, so with a 0.02
			// second step it moves 0.4 units per step, whatever the distance to the target.
			var newPos = Vector3.Lerp(pos, pos + (_target - pos).normalized, Time.fixedDeltaTime * SPEED);
			transform.position = newPos;

			// If we are enough close to the target, let's pick a new one
			if(Vector2.Distance(newPos, _target) < THRESHOLD)
			{
				_target = GetNextTarget();
			}
		}
		#endregion

		#region Methods
		private Vector3 GetNextTarget()
		{
			// Pick the next target
			_pointer++;
			// The index wraps, so with two points the target alternates 1, 0, 1, ...
			if(_pointer >= Config.Points.Length)
			{
				_pointer = 0;
			}

			return Config.Points[_pointer].position;
		}
		
		private Vector3 GetNormal(Collision2D collision, DynamicObject dynamicObject)
		{
            // The surface normal is the trampoline's facing direction turned 90 degrees
            // counter-clockwise, for example z = 0 gives a facing of (1,0) and a normal of (0,1);
            // the collision and object are only used for the debug lines.
            Vector3 hitPos = transform.position + new Vector3(Mathf.Cos(transform.eulerAngles.z * Mathf.Deg2Rad), Mathf.Sin(transform.eulerAngles.z * Mathf.Deg2Rad), 0);
            Vector3 center = (hitPos - transform.position).normalized;
            Vector3 normal = Quaternion.AngleAxis(90, Vector3.forward) * center;

            Debug.DrawLine(transform.position, transform.position + normal, Color.yellow);
            Debug.DrawLine(transform.position, hitPos, Color.yellow);
            Debug.DrawLine(collision.contacts[0].point, dynamicObject.LastPosition, Color.blue);

            return normal;
        }
		#endregion

		#region Callback flow
		private void OnCollisionEnter2D(Collision2D collision)
		{
			BulletCtrl bullet = collision.gameObject.GetComponentInParent<BulletCtrl>();
			if(bullet != null)
			{ 
                var body = collision.gameObject.GetComponent<Rigidbody2D>();
                // The bullet keeps its speed from the previous fixed step but takes the normal's
                // direction, for example speed 10 at z = 0 gives a velocity of (0,10); spin is
                // cleared.
                var force = GetNormal(collision, bullet) * bullet.LastVelocity.magnitude;
                body.velocity = force;
                body.angularVelocity = 0;
				
                _boing.Play();
				_animator.SetTrigger("Collision");
			}
		}

		private void OnTriggerEnter2D(Collider2D collider)
		{
			BulletCtrl bullet = collider.gameObject.GetComponent<BulletCtrl>();
			// Only bullets that can still do damage are destroyed on entering the trigger.
			if(bullet != null && bullet.CanDoDamages)
			{
				bullet.Destroy();
			}
		}
		#endregion
	}
}
