/*
 * Holds a team's players, its round and game scores, its structure for the current round, its
 * active powerups and the outcome of its last round. Players take turns in rotation through
 * GetNextPlayer. Powerups arrive through AddPowerup and leave either when they raise Deactivated
 * or when PrepareForTheRound clears them. Round increments GameScore and sets WasVictorious when a
 * round is decided.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SOLLETRO.Model;

namespace TheNeighbourhood.GameModel
{
	/// <summary>
	/// Classe représentant une équipe de joueurs.
	/// </summary>
	public class Team : AbstractModel
	{
		#region Events
		public event EventHandler<HadAPowerupEventArgs> HadAPowerup;
		#endregion

		#region Private fields
		private string _name;
		private int _roundScore;
        private int _gameScore;
		private IList<Player> _players;
		private IList<Powerup> _powerups;
		/// <summary>
		/// Position of the player that GetNextPlayer returns next. It is kept below Players.Count.
		/// </summary>
		private int _currentPlayerIndex;
        private TeamStructure _structure;
		private Color _color;
		/// <summary>
		/// Null until a round has been decided. Round reads it to choose the order for the next
		/// round.
		/// </summary>
		private bool? _wasVictorious;

		#endregion Private fields

		#region Constructors

		public Team(string name, Color color)
		{
			_players = new List<Player>();
			_powerups = new List<Powerup>();
			_name = name;
			_color = color;
			_wasVictorious = null;
			PrepareForTheGame();
		}

		#endregion Constructors

		#region Public properties

		public int GameScore
		{
			get { return _gameScore; }
			set { SetField(ref _gameScore, value, () => GameScore); }
		}

		public int RoundScore
		{
			get { return _roundScore; }
			set { SetField(ref _roundScore, value, () => RoundScore); }
		}
		/// <summary>
		/// Represente le nom de l'equipe.
		/// </summary>
		public String Name
		{
			get { return _name; }
			set { SetField(ref _name, value, () => Name); }
		}

        /// <summary>
        /// Represente la structure de l'equipe
        /// </summary>
        public TeamStructure Structure
        {
            get { return _structure; }
            set { SetField(ref _structure, value, () => Structure);}
        }
		/// <summary>
		/// Represent the players of the team.
		/// </summary>
		public IList<Player> Players
		{
			get { return _players; }
			set { SetField(ref _players, value, () => Players); }
		}

		public Color Color
		{
			get { return _color; }
			set { SetField(ref _color, value, () => Color); }
		}

		public bool? WasVictorious
		{
			get { return _wasVictorious; }
			set { SetField(ref _wasVictorious, value, () => WasVictorious); }
		}
		#endregion Public properties

		#region Public methods

		/// <summary>
		/// Add a new player to the team.
		/// </summary>
		/// <param name="player">The new player</param>
		public void AddPlayer(Player player)
		{
			Players.Add(player);
			OnPropertyChanged(() => Players);
		}

		/// <summary>
		/// Remove a player from the team.
		/// </summary>
		/// <param name="player">The player to remove</param>
		public void RemovePlayer(Player player)
		{
            Players.Remove(player);
			// Example: with three players and the index at 2, removing one leaves two players, so
			// the index wraps to 0 instead of pointing past the end.
			if (_currentPlayerIndex >= Players.Count)
			{
				_currentPlayerIndex = 0;
			}
			OnPropertyChanged(() => Players);
		}

        /// <summary>
		/// Remove all players from the team.
		/// </summary>
		public void RemovePlayers()
		{
            Players.Clear();
			OnPropertyChanged(() => Players);
		}

		public bool AddPowerup(Powerup powerup)
		{
			// HadAPowerup is raised before the check, so listeners hear of every pickup, including
			// ones that only refresh a duration.
			var args = new HadAPowerupEventArgs(powerup);
			OnHadAPowerup(args);
			// Only an existing entry marked non-stackable is matched. This method adds such an
			// entry only when none matches, so at most one exists per identifier through this
			// path. A match gets the new duration, and the false return leaves the new powerup
			// Available.
			var samePowerup = _powerups.SingleOrDefault(p => p.Identifier == powerup.Identifier && !p.CanStack);
			if (samePowerup != null)
			{
				samePowerup.Duration = powerup.Duration;
				return false;
			}

			_powerups.Add(powerup);
			powerup.Deactivated += OnPowerupDeactivated;
			return true;
		}

		public void RemovePowerup(Powerup powerup)
		{
			_powerups.Remove(powerup);
		}

		public IList<Powerup> Powerups
		{
			get { return _powerups; }
		}

		public void PrepareForTheGame()
		{
			RoundScore = 0;
            GameScore = 0;
			_currentPlayerIndex = 0;
		}

		/// <summary>
		/// Detaches the handlers before clearing, so powerups dropped here no longer remove
		/// themselves from this team. GameScore and WasVictorious are kept, because Round reads
		/// WasVictorious after calling this.
		/// </summary>
		public void PrepareForTheRound()
		{
			foreach (Powerup powerup in Powerups)
			{
				powerup.Deactivated -= OnPowerupDeactivated;
			}
			Powerups.Clear();
			RoundScore = 0;
		}

		/// <summary>
		/// Requires Structure to be set.
		/// </summary>
		public void PrepareForNextTurn()
		{
			_structure.PrepareForNextTurn();
		}

		/// <summary>
		/// Throws NotEnoughPlayersException on an empty team, which Round.Turn catches. Example
		/// with two players: the indices go 0, 1, then back to 0.
		/// </summary>
		public Player GetNextPlayer()
		{
			if (_players.Count == 0)
			{
				throw new NotEnoughPlayersException();
			}

			Player player = _players[_currentPlayerIndex++];

			if (_currentPlayerIndex >= _players.Count)
			{
				_currentPlayerIndex = 0;
			}

			return player;
		}

		public void IsAttacked()
		{
			_structure.IsAttacked();
		}

		public void Attack()
		{
			_structure.Attack();
		}
		#endregion Public methods

		#region Private methods

		private void OnPowerupDeactivated(object sender, EventArgs e)
		{
			Powerup powerup = (Powerup)sender;
			RemovePowerup(powerup);
			powerup.Deactivated -= OnPowerupDeactivated;
		}

		private void OnHadAPowerup(HadAPowerupEventArgs args)
		{
			if (HadAPowerup != null)
			{
				HadAPowerup(this, args);
			}
		}

		#endregion
	}
}
