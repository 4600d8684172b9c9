/*
 * Powerup that drops rockets from the sky. Activation schedules PowerupsMeta.RainOfBombsAmount
 * rockets, each after its own random delay between the configured minimum and maximum. Each rocket
 * spawns at a random x across the camera's visible width and a height of 60 to 80. It has no
 * gravity and is pushed downward with a force of 4000 tilted up to 45 degrees either way. The
 * powerup deactivates itself three seconds after the latest scheduled rocket.
 */
using UnityEngine;
using TheNeighbourhood.GameModel;
using SOLLETRO.Utils;
using SOLLETRO;

namespace TheNeighbourhood.GameLogic
{
    public class RainOfBombsPowerupCtrl : AbstractPowerupCtrl
    {
        [SerializeField] private BulletCtrl _rocket;

        private const float Y_POS = 60;

        public override void Activate(TeamCtrl teamCtrl)
        {
            GenerateRockets();
        }

        public override void VDeactivate()
        {
            base.VDeactivate();
        }

        private void GenerateRockets()
        {
            CameraBoundary camera = FindObjectOfType<CameraBoundary>();

            // Left and right edges are taken once at activation from the camera's centre and
            // width, so every rocket uses the view as it was then.
            float left = camera.transform.position.x - camera.Size.x / 2;
            float right = camera.transform.position.x + camera.Size.x / 2;
            float delay = 0;

            for (int i = 0; i < PowerupsMeta.RainOfBombsAmount; i++)
            {
                float rndDelay = Random.Range(PowerupsMeta.RainOfBombsMinDuration, PowerupsMeta.RainOfBombsMaxDuration);
                TimerUtil.instance.CreateDelay(rndDelay, () =>
                {
                    CreateRocket(new Vector2(Random.Range(left, right), Y_POS + Random.Range(0f, 20f)));
                });

                // Keeps the largest delay, for example delays of 1.2, 3.5 and 2.0 give 3.5 and a
                // deactivation at 6.5 seconds.
                delay = Mathf.Max(delay, rndDelay);
            }

            // Clear the powerup
            TimerUtil.instance.CreateDelay(delay + 3, () =>
            {
                VDeactivate();
            });
        }

        private void CreateRocket(Vector2 position)
        {
            // Each rocket is registered and set up as a bullet before its physics is changed.
            BulletCtrl bullet = Instantiate(_rocket, position, _rocket.transform.rotation);
           
            GameManager.instance.RegisterBehaviour(bullet.gameObject, true, true, true);
            bullet.VSetupBullet();

            // Remove the gravity
            bullet.Body.gravityScale = 0;
            bullet.transform.localScale = Vector3.one;

            // Give it a little random direction
            float angle = Random.Range(-45, 45);
            bullet.Body.AddForce(Quaternion.Euler(new Vector3(0, 0, angle)) * Vector3.down * 4000);

            // Launch !
            bullet.Model.State = BulletState.Launched;
            bullet.EnableColliders();
        }
    }
}
