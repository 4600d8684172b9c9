/*
 * A bullet that counts down its remaining bounces on a status label and, on each bounce that
 * leaves it alive, spawns short-lived particles and applies an explosion using a separate bounce
 * force. Boost raises the bounce cap and enlarges the normal explosion.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TheNeighbourhood.GameLogic
{
    public class CowBulletCtrl : BulletCtrl
    {
        [SerializeField]
        private float _explosionForceOfBouncesWhenBoosted;
        [SerializeField]
        GameObject _miniExplosionParticles;

        public override void VSetupBullet () {
            base.VSetupBullet();
            // The label starts at one more than MaxBounces, before any bounce is counted.
            _status.GetComponentInChildren<Text>().text = (_model.MaxBounces + 1).ToString();
        }

        protected override void VOnBounce () {
            base.VOnBounce();
            if (_model.State != GameModel.BulletState.Destroyed)
            {
                var particuleExplosion = Instantiate(_miniExplosionParticles, transform.position, transform.rotation);
                // The particle instance removes itself after two seconds.
                Destroy(particuleExplosion, 2.0f);
                // The force is swapped only for this ApplyExplosion call and then restored, so
                // later explosions use the normal force again.
                var temp = _maxExplosionForce;
                _maxExplosionForce = _explosionForceOfBouncesWhenBoosted;
                ApplyExplosion(false);
                _maxExplosionForce = temp;
            }

            // For example, with MaxBounces 3 and Bounces 1, the label shows 3.
            _status.GetComponentInChildren<Text>().text = (_model.MaxBounces + 1 - _model.Bounces).ToString();
        }

        public override void Boost () {
            base.Boost();
            _model.MaxBounces = 7;
            _status.GetComponentInChildren<Text>().text = (_model.MaxBounces + 1).ToString();

            // These are multiplied in place, so each Boost call compounds: two calls give 1.44
            // times.
            _maxExplosionForce *= 1.2f;
            _explosionRadius *= 1.2f;
        }
    }
}
