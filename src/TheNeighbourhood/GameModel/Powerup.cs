/*
 * Represents a power-up that a team can pick up. It starts Available, and Activate hands it to a
 * Team. The team either accepts it as a new entry or rejects it and only refreshes the duration of
 * a matching non-stackable one. Once it is accepted, the team listens for Deactivated and drops
 * the power-up when that event fires.
 */
using SOLLETRO.Model;
using System;

namespace TheNeighbourhood.GameModel
{
	public class Powerup : AbstractModel
	{
		#region Fields

		private PowerupState _state;
		private PowerupType _type;
		private string _identifier;
		private string _name;
		private bool _blockTurnEnd;
		private bool _canStack;
		private int _duration;

		#endregion

		public event EventHandler Deactivated;

		#region Constructors

		public Powerup(string identifier, bool blockTurnEnd, int duration, PowerupType type, bool canStack, string name)
		{
			_identifier = identifier;
			_state = PowerupState.Available;
			_type = type;
			_duration = duration;
			_blockTurnEnd = blockTurnEnd;
			_canStack = canStack;
			_name = name;
		}

		#endregion

		#region Public properties

		public PowerupState State
		{
			get { return _state; }
			set { SetField(ref _state, value, () => State); }
		}

		public PowerupType Type
		{
			get { return _type; }
			set { SetField(ref _type, value, () => Type); }
		}

		public int Duration
		{
			get { return _duration; }
			set { SetField(ref _duration, value, () => Duration); }
		}

		public bool BlockTurnEnd
		{
			get { return _blockTurnEnd; }
			set { SetField(ref _blockTurnEnd, value, () => BlockTurnEnd); }
		}

		public bool CanStack
		{
			get { return _canStack; }
			set { SetField(ref _canStack, value, () => CanStack); }
		}

		public string Identifier
		{
			get { return _identifier; }
			set { SetField(ref _identifier, value, () => Identifier); }
		}

		public string Name
		{
			get { return _name; }
			set { SetField(ref _name, value, () => Name); }
		}
		#endregion

		#region Public methods

		/// <summary>
		/// Succeeds at most once per instance. From Available it asks the team to take it, and only
		/// a true reply moves it to Activated. The field is written directly, so no State change
		/// notification is raised here.
		/// </summary>
		public bool Activate(Team team)
		{
			if (_state == PowerupState.Available)
			{
				if (team.AddPowerup(this))
				{
					_state = PowerupState.Activated;
					return true;
				}
				else return false;
			}
			else return false;
		}

		/// <summary>
		/// Only raises Deactivated. State stays Activated, so this instance cannot be activated
		/// again.
		/// </summary>
		public void Deactivate()
		{
			OnDeactivated();
		}

		private void OnDeactivated()
		{
			if (Deactivated != null)
			{
				Deactivated(this, EventArgs.Empty);
			}
		}
		#endregion
	}
}
