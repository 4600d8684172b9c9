/*
 * Bullet that sticks to what it hits: on ground it freezes as kinematic, and on another body it is
 * pinned there by a fixed joint. Half a second after sticking it counts as glued. From then on, a
 * new collision or the loss of the joined body destroys its model. The destroyed hook runs the
 * base version only once.
 */
using UnityEngine;
using SOLLETRO.Utils;
using TheNeighbourhood.GameModel;

namespace TheNeighbourhood.GameLogic
{
    public class FlowermineBulletCtrl : BulletCtrl
    {
        [SerializeField]
        private FixedJoint2D _joint;

        [SerializeField]
        private GameObject _mineParticles;

        private bool _glued = false;
        private bool _destroying = false;

        public override void VUpdate()
        {
            base.VUpdate();
            // A null connected body while not kinematic means the object it was jointed to has
            // gone, so the mine is destroyed with it; ground-glued mines are kinematic and skip
            // this.
            if (_glued && _joint.connectedBody == null && !Body.isKinematic) {
                    _glued = false;
                    _model.Destroy();
            }
        }

        protected override bool OnCollisionEnter2D(Collision2D collision)
        {
            if (base.OnCollisionEnter2D(collision)) {
                return true;
            }
            if (_glued && !_destroying) {
                _model.Destroy();
            } else if (!_glued && collision.gameObject.GetComponent<FlowermineBulletCtrl>() == null && collision.gameObject.tag != "Trampoline") {
                GlueMine(collision);
            }
            return false;
        }

        protected override void VOnDestroyed()
        {
            if (!_destroying)
            {
                _destroying = true;
                base.VOnDestroyed();
            }
        }

        void GlueMine(Collision2D collision) {
            if (collision.gameObject.tag == "Ground") {
                Body.isKinematic = true;
            } else {
                _joint.enabled = true;
                _joint.connectedBody = collision.gameObject.GetComponent<Rigidbody2D>();
            }
            // On delaye pour laisser le temps a la mine d'etre bien collée avant la destruction (OnDisable)
            TimerUtil.instance.CreateDelay(0.5f, () => _glued = true);
            Destroy(_mineParticles);
        }
    }
}
