using System;
using System.Linq.Expressions;
using UnityEngine;
using SOLLETRO.Model;

namespace SOLLETRO
{
	/// <summary>
	/// Base of every behaviour of the game: the GameManager calls its V-methods
	/// </summary>
	public class GameBehaviour : MonoBehaviour
	{
		public virtual void VAwake() { }

		public virtual void VStart() { }

		public virtual void VFixedUpdate() { }

		public virtual void VUpdate() { }

		public virtual void VLateUpdate() { }

		/// <summary>
		/// Stops the behaviour and destroys its game object
		/// </summary>
		public virtual void VDestroyBehaviour()
		{
			enabled = false;
			GameManager.instance.UnregisterBehaviour(this);
			Destroy(gameObject);
		}

		/// <summary>
		/// Registers the behaviour as it starts
		/// </summary>
		protected void Start()
		{
			GameManager.instance.OnBehaviourStarted(this);
		}

		protected static string GetPropertyName<T>(Expression<Func<T>> property)
		{
			return AbstractModel.GetPropertyName(property);
		}
	}
}
