/*
 * Moves a bird sideways each physics step at a signed speed. The sign of _speed sets both its
 * direction and its facing through localScale.x, so every change of speed reapplies the scale. It
 * turns back when a one-unit raycast ahead hits a collider, or when it is past ±50 on x and still
 * heading outward. A trigger contact with ground or a bullet calls Die, which stops movement, lets
 * gravity pull the body down, plays the death animation and destroys the behaviour ten seconds
 * later.
 */
namespace TheNeighbourhood.GameLogic
{
    using SOLLETRO;
    using SOLLETRO.Utils;
    using UnityEngine;

    public class Bird : GameBehaviour
    {
        /// <summary>
        /// Half-width of the x range the bird patrols, centred on x = 0.
        /// </summary>
        private const float BOUNDARY = 50f;

        [SerializeField] private float _speed;
        [SerializeField] private Animator _animator;

        public bool IsAlive { get; private set; }

        public float Speed
        {
            set
            {
                this._speed = value;
                // Keeps the facing in step with the new sign, e.g. a value of -3 gives localScale
                // (-1, 1, 1).
                this.SetScale();
            }
        }

        public override void VAwake()
        {            
            base.VAwake();
            this.SetScale();
            this.IsAlive = true;
        }

        public override void VFixedUpdate()
        {
            base.VFixedUpdate();

            if (this.IsAlive) {
                this.Move();
            }
        }

        private void Move()
        {
            var pos = this.transform.position.x;
            // Speed is in units per second, e.g. 2 over a 0.02 s step moves the bird 0.04 units.
            pos += this._speed * Time.deltaTime;
            this.transform.position = new Vector3(pos, this.transform.position.y, this.transform.position.z);

            this.FlipIfNeeded();
        }

        private void FlipIfNeeded()
        {
            // Casts one unit in the direction of travel; Mathf.Sign returns 1 for zero, so a
            // stopped bird casts to the right.
            var hit = Physics2D.Raycast(this.transform.position, Vector3.right * Mathf.Sign(this._speed), 1f);
            Debug.DrawLine(this.transform.position, this.transform.position + Vector3.right * Mathf.Sign(this._speed), Color.red, Time.fixedDeltaTime);

            if (hit.collider != null) {
                this.Flip();
            } else if (this.transform.position.x >= Bird.BOUNDARY && Mathf.Sign(this._speed) == 1f || this.transform.position.x <= -Bird.BOUNDARY && Mathf.Sign(this._speed) == -1f) {
                this.Flip();
            }
        }

        private void Flip()
        {
            this._speed *= -1;
            this.SetScale();
        }

        private void SetScale()
        {
            this.transform.localScale = new Vector3(Mathf.Sign(this._speed), 1, 1);
        }

        private void OnTriggerEnter2D(Collider2D collider)
        {
            var ground = collider.gameObject.GetComponent<StructureMaterialCtrl>();
            var bullet = collider.gameObject.GetComponent<BulletCtrl>();
            if (ground != null || bullet != null) {
                this.Die();
            }
        }

        public void Die()
        {
            // Makes Die run only once, so a second hit neither replays the animation nor schedules
            // another destroy.
            if (this.IsAlive == false) {
                return;
            }

            this.IsAlive = false;
            // Turning the collider off stops any more trigger contacts, and gravity then lets the
            // body fall.
            this.GetComponent<CircleCollider2D>().enabled = false;
            this.GetComponent<Rigidbody2D>().gravityScale = 1f;
            this._animator.SetTrigger("Dead");
            TimerUtil.instance.CreateDelay(10f, base.VDestroyBehaviour);
        }
    }
}
