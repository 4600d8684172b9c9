/*
 * Base for physics-driven objects such as powerups and structure pieces. Each fixed step it
 * records the Rigidbody2D's velocity, angular velocity, position and rotation, so VResetTransform
 * can put the object back to that recorded state. Exiting a Boundary-tagged trigger calls the
 * VOnGameZoneExit hook for subclasses to handle.
 */
using UnityEngine;

using SOLLETRO;
using SOLLETRO.Model;
using SOLLETRO.Utils;

namespace TheNeighbourhood.GameLogic
{
    // Abstract class implementing generic method to retrieve common behaviour to powerups and structure materials
	public abstract class DynamicObject : GameBehaviour
	{
        protected Rigidbody2D _dynamicBody;

        public Vector3 LastVelocity { get; protected set; }
		public float LastAngularVelocity { get; protected set; }
	
		public Vector3 LastPosition { get; protected set; }
		public Quaternion LastRotation { get; protected set; }

        public override void VAwake()
        {
            base.VAwake();

            _dynamicBody = GetComponent<Rigidbody2D>();
        }

		public override void VFixedUpdate()
		{
			base.VFixedUpdate();

			// Skipped when there is no body, for example after a subclass destroyed it, so the
			// last recorded values stay frozen.
			if(_dynamicBody != null)
			{
				LastVelocity = _dynamicBody.velocity;
				LastAngularVelocity = _dynamicBody.angularVelocity;
				LastPosition = transform.position;
				LastRotation = transform.rotation;
			}
		}

		/// <summary>
		/// Restores the state from the previous fixed step, which undoes the physics response of a
		/// collision; it needs the body to still exist.
		/// </summary>
		public virtual void VResetTransform()
		{
			_dynamicBody.velocity = LastVelocity;
			_dynamicBody.angularVelocity = LastAngularVelocity;
			transform.rotation = LastRotation;
			transform.position = LastPosition;	
		}

		// To override :)
		protected virtual void VOnGameZoneExit(){}

		// To override :)
		protected virtual void OnTriggerExit2D(Collider2D collider)
		{
			if(collider.tag == "Boundary")
			{
				VOnGameZoneExit();
			}
		}
		
		/// <summary>
		/// Impulse along the contact normal: normal (0,1), velocity (3,-4) and mass 2 give |(-4)·2|
		/// = 8.
		/// </summary>
		protected float GetForceImpact(Vector2 normal, Vector3 velocity, float mass)
		{
			return Mathf.Abs(Vector3.Dot(normal, velocity) * mass);
		}
	}
}
