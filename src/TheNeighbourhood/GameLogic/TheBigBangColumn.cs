/*
 * Pushes a TheBigBangVehicle when a bullet hits or enters this column, moving the vehicle's Target
 * 4.5 units away from the side the bullet came from.
 */
using UnityEngine;
using SOLLETRO;

namespace TheNeighbourhood.GameLogic
{
    public class TheBigBangColumn : GameBehaviour
    {
        [SerializeField]
        private TheBigBangVehicle _vehicle;

        private void OnCollisionEnter2D(Collision2D collision)
        {
            BulletCtrl bulletCtrl = collision.gameObject.GetComponent<BulletCtrl>();
            ApplyForce(bulletCtrl);
        }

        private void OnTriggerEnter2D(Collider2D collider)
        {
            BulletCtrl bulletCtrl = collider.gameObject.GetComponent<BulletCtrl>();
            ApplyForce(bulletCtrl);
        }

        private void ApplyForce(BulletCtrl bulletCtrl)
        {
            if (bulletCtrl != null)
            {
                if (bulletCtrl is TwinBabBulletCtrl)
                {
                    // twin bab bullets handle TheBigBang moves on their own
                    return;
                }

                // Mini bullets already in the Missed state push nothing.
                if ((bulletCtrl is TwinBabMiniBulletCtrl) && (bulletCtrl.Model.State == TheNeighbourhood.GameModel.BulletState.Missed))
                {
                    return;
                }

                // A bullet exactly level with the column gets a sign of 1 and pushes toward
                // positive x.
                _vehicle.Target = _vehicle.Target + Mathf.Sign(transform.position.x - bulletCtrl.transform.position.x) * 4.5f;
            }
        }
    }
}
