/*
 * Writes to a UI text the impact of the first hard collision a structure piece takes, and copies
 * the piece's hit points each physics step so they can be watched in the inspector. On a collision
 * it takes the faster of the two bodies' last recorded velocities, together with that body's mass.
 * It then scales the velocity's component along the contact normal by that mass.
 */
using UnityEngine;
using UnityEngine.UI;
using SOLLETRO;
using TheNeighbourhood.GameLogic;

public class MaterialForceChecker : MonoBehaviour
{
    public Text _text;
    public bool _checkCollapsing;

    public int _hitPoints;

    void OnCollisionEnter2D(Collision2D collision)
    {
        Rigidbody2D rigidbody = this.GetComponent<Rigidbody2D>();
        float mass = rigidbody.mass;

        Vector3 velocity = this.GetComponent<DynamicObject>().LastVelocity;

        Rigidbody2D otherRigidbody = collision.gameObject.GetComponent<Rigidbody2D>();
        DynamicObject otherDynamicObject = collision.gameObject.GetComponent<DynamicObject>();
        if(otherRigidbody != null && otherDynamicObject != null)
        {
            // Comparing squared magnitudes picks the faster body without a square root. The other
            // body is only considered when it has both a Rigidbody2D and a DynamicObject.
            if (otherDynamicObject.LastVelocity.sqrMagnitude > velocity.sqrMagnitude)
            {
                velocity = otherDynamicObject.LastVelocity;
                mass = otherRigidbody.mass;
            }
        }

        // Rounding happens before the check below, so a raw impact of 1.4 becomes 1 and is
        // ignored, while 1.6 becomes 2 and is shown.
        int impact = Mathf.RoundToInt(GetForceImpact(collision.contacts[0].normal, velocity, mass));

        if (impact > 1f)
        {
            // The text is written only while it is empty or still shows "Force", so only the first
            // qualifying impact is kept. Bullet hits always count; other collisions count only
            // when _checkCollapsing is set.
            if(string.IsNullOrEmpty(_text.text) || _text.text == "Force")
            {
                if (_checkCollapsing || collision.gameObject.tag == "Bullet")
                {
                    _text.text = string.Format("Impact: {0}", impact);

                    if (this.gameObject.name == "Roof (4)")
                    {
                        Debug.Log("Relative:" + collision.relativeVelocity.sqrMagnitude);
                        Debug.Log("Object velocity:" + this.GetComponent<DynamicObject>().LastVelocity);
                        if(otherDynamicObject != null)
                        {
                            Debug.Log("Other object velocity:" + otherDynamicObject.LastVelocity.sqrMagnitude);
                        }
                        Debug.Log("Velocity taken:" + velocity.sqrMagnitude);
                        Debug.Log("Impact:" + impact);
                    }
                }
            }
        }
    }

    void FixedUpdate()
    {
        _hitPoints = GetComponent<StructureMaterialCtrl>().Model.HitPoints;
    }

    /// <summary>
    /// With normal (0,1), velocity (3,-4,0) and mass 2, the result is |-4 × 2| = 8. The Vector2
    /// normal widens to a Vector3 with z = 0.
    /// </summary>
    private float GetForceImpact(Vector2 normal, Vector3 relativeVelocity, float mass)
    {
        return Mathf.Abs(Vector3.Dot(normal, relativeVelocity) * mass);
    }
}
