/*
 * Holds the characters a team fields in a round and reports when none are left. Assigning
 * Characters points each character at this structure and subscribes to its PropertyChanged. When a
 * character's State becomes Dead, the character is removed and the turn index is adjusted. If the
 * list is then empty, TeamLost is raised for Round to settle the round. GetNextCharacter cycles
 * through the remaining characters, and Characters must be set before the other members are used.
 */
using SOLLETRO.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TheNeighbourhood.GameModel
{
	public class TeamStructure : Structure
	{
		#region Events
		public event EventHandler TeamLost;
		#endregion

		#region Private Fields
		private Team _team;
		#endregion
		#region Protexted fields
		protected IList<Character> _characters;
		protected Character _currentCharacter;
		protected int _currentCharacterIndex;
		#endregion

		#region Constructors

		public TeamStructure(Team team)
		{
			_team = team;
		}
		#endregion

		#region Public properties

		public Team Team
		{
			get { return _team; }
			set { SetField(ref _team, value, () => Team); }
		}

		public Character CurrentCharacter
		{
			get { return _currentCharacter; }
			set { SetField(ref _currentCharacter, value, () => CurrentCharacter); }
		}

		public IList<Character> Characters
		{
			get { return _characters; }

			// Unsubscribes from the old list first, so removed characters no longer trigger death
			// handling here.
			set
			{
				if (_characters != null)
				{
					UnsubscribeFromCharacters();
				}
				foreach (var character in value)
				{
					character.Structure = this;
				}
				SetField(ref _characters, value, () => Characters);
				SubscribeToCharacters();
			}
		}

		#endregion Public properties

		/// <summary>
		/// Each character draws 0, 1 or 2. A 0 leaves it as it is, 1 makes it panic and 2 makes it
		/// angry.
		/// </summary>
		public void IsAttacked()
		{
			Random rnd = new Random();
			foreach (var character in _characters)
			{
				int state = rnd.Next(0, 3);
				if (state == 1) character.Panic();
				else if (state == 2) character.Angry();
			}
		}

		/// <summary>
		/// Uses the character last returned by GetNextCharacter.
		/// </summary>
		public void Attack()
		{
			_currentCharacter.Taunt();
		}

		public int RemainingCharacters
		{
			get { return _characters.Where(c => c.State != CharacterState.Dead).ToList().Count; }
		}
		#region Public methods

		public Character GetNextCharacter()
		{
			if (_characters == null || _characters.Count == 0)
			{
				throw new ExecutionEngineException("There is no character in the structure.");
			}
			// Example with three characters: index 2 returns the third character and wraps the
			// index to 0.
			CurrentCharacter = _characters[_currentCharacterIndex];

			if (_currentCharacterIndex + 1 >= _characters.Count)
			{
				_currentCharacterIndex = 0;
			}
			else
			{
				_currentCharacterIndex++;
			}
			return _currentCharacter;
		}
		#endregion
		#region Public methods
		public void PrepareForNextTurn()
		{
			foreach (Character character in _characters)
			{
				character.Standby();
			}
		}
		#endregion
		#region Private methods
		private void UnsubscribeFromCharacters()
		{
			foreach (Character character in _characters)
			{
				character.PropertyChanged -= OnCharacterPropertyChanged;
			}
		}

		private void SubscribeToCharacters()
		{
			foreach (Character character in _characters)
			{
				character.PropertyChanged += OnCharacterPropertyChanged;
			}
		}

		/// <summary>
		/// Keeps the next-turn index on the same character. With [A,B,C] and index 2, if B dies the
		/// index shifts to 1, which is still C. If C dies instead, index 2 is past the end of [A,B]
		/// and wraps to 0. When one character is left, the player whose turn it is may suicide,
		/// matching the rule in Turn.
		/// </summary>
		private void HandleCharacterDeath(Character character)
		{
			int index = _characters.IndexOf(character);
			if (index < _currentCharacterIndex)
			{
				_currentCharacterIndex--;
			}
			_characters.Remove(character);
			if (_currentCharacterIndex >= _characters.Count)
			{
				_currentCharacterIndex = 0;
			}
			character.PropertyChanged -= OnCharacterPropertyChanged;

			if (_characters.Count == 0)
			{
				OnTeamLost();
			}

			if(_characters.Count == 1)
			{
				var currentPlayer = _team.Players.FirstOrDefault(p => p.IsTurn);
				if(currentPlayer != null)
				{
					currentPlayer.CanSuicide = true;
				}
			}
		}

		private void OnCharacterPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			Character character = (Character)sender;
			if (e.PropertyName == GetPropertyName(() => character.State) &&
				character.State == CharacterState.Dead)
			{
				HandleCharacterDeath(character);
			}
		}

		private void OnTeamLost()
		{
			if (TeamLost != null)
			{
				TeamLost(this, EventArgs.Empty);
			}
		}
		#endregion

	}
}
