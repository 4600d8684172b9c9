/*
 * Runs one round of play between teams. Start gives each team a new TeamStructure, listens for its
 * TeamLost event and sets the team order. Turn is then called repeatedly: each call moves to the
 * next team, takes that team's next player and next character, passes the turn from the previous
 * player, and advances the central structure and each team's structure. When a structure runs out
 * of characters, OnTeamLost awards the round to the other team and decides from the game mode
 * whether the match is over, and End raises RoundEnded once. CentralStructure must be set before
 * Turn is called.
 */
using System;
using SOLLETRO.Model;
using System.Collections.Generic;
using System.Linq;

namespace TheNeighbourhood.GameModel
{
	public class Round : AbstractModel
	{
		#region Events

		public event EventHandler<RoundEndedEventArgs> RoundEnded;

		#endregion

		#region Private fields
		private int _number;

		private Game _game;
		private IList<Team> _teams;
		private IList<TeamStructure> _teamStructures;
		private Player _currentPlayer;
		/// <summary>
		/// Index in _teams of the team that plays on the next Turn call. It wraps back to 0.
		/// </summary>
		private int _currentTeamIndex;
		private Team _currentTeam;
		private RoundState _state;
		private float _cooldown;
		private int _progressionLevel;
		private bool _hasTimeout;
		private NeutralStructure _centralStructure;
		#endregion

		#region Constructor

		public Round(IList<Team> teams, int number, Game game)
		{
			_teams = teams;
			_number = number;
			_state = RoundState.Initialized;
			_game = game;
			_teamStructures = new List<TeamStructure>();
		}
		#endregion

		#region Public properties

		public Game Game
		{
			get { return _game; }
			set { SetField(ref _game, value, () => Game); }
		}

		public IList<Team> Teams
		{
			get { return _teams; }
			set { SetField(ref _teams, value, () => Teams); }
		}

		public Team CurrentTeam
		{
			get { return _currentTeam; }
			set { SetField(ref _currentTeam, value, () => CurrentTeam); }
		}

		public Player CurrentPlayer
		{
			get { return _currentPlayer; }
			set { SetField(ref _currentPlayer, value, () => CurrentPlayer); }
		}

		public RoundState State
		{
			get { return _state; }
			private set { SetField(ref _state, value, () => State); }
		}

		public float Cooldown
		{
			get { return _cooldown; }
			set { SetField(ref _cooldown, value, () => Cooldown); }
		}

		public bool HasTimeout
		{
			get { return _hasTimeout; }
			set { SetField(ref _hasTimeout, value, () => HasTimeout); }
		}

		public int Number
		{
			get { return _number; }
			set { SetField(ref _number, value, () => Number); }
		}

		public int ProgressionLevel
		{
			get { return _progressionLevel; }
			set { SetField(ref _progressionLevel, value, () => ProgressionLevel); }
		}

		public NeutralStructure CentralStructure
		{
			get { return _centralStructure; }
			set { SetField(ref _centralStructure, value, () => CentralStructure); }
		}

		#endregion

		#region Destructor
		~Round()
		{ 
			foreach (var teamStructure in _teamStructures)
			{
				teamStructure.TeamLost -= OnTeamLost;
			}

			if (_currentPlayer != null)
			{
				_currentPlayer.CurrentCharacter.PropertyChanged -= OnCurrentCharacterPropertyChanged;
			}
		}
		#endregion

		#region Public methods
		/// <summary>
		/// Must come before Turn, because the structures that Turn reads from are created here.
		/// Returns the same round so calls can be chained.
		/// </summary>
		public Round Start(int progressionLevel)
		{
			_progressionLevel = progressionLevel;
			SetupTeams();
			State = RoundState.Started;
			return this;
		}

		/// <summary>
		/// Example with two teams: the first call plays _teams[0] and moves the index to 1, and the
		/// next call plays _teams[1] and wraps the index to 0. If the chosen team has no players,
		/// the caught exception makes the method return null. If its structure has no characters,
		/// the player is returned without the turn being handed over. In both cases CurrentTeam has
		/// already advanced.
		/// </summary>
		public Player Turn()
		{
			Player nextPlayer = null;
			try
			{
				nextPlayer = SetNextTeam().GetNextPlayer();
				nextPlayer.CurrentCharacter = _currentTeam.Structure.GetNextCharacter();
				nextPlayer.CurrentCharacter.PropertyChanged += OnCurrentCharacterPropertyChanged;
				// A player may only suicide with the team's last character. TeamStructure also
				// turns this on when deaths leave one character.
				nextPlayer.CanSuicide = nextPlayer.Team.Structure.Characters.Count == 1;
				nextPlayer.IsTurn = true;

				var previousPlayer = CurrentPlayer;
				CurrentPlayer = nextPlayer;

				if (previousPlayer != null)
				{
					previousPlayer.CanSuicide = false;
					previousPlayer.IsTurn = false;
					previousPlayer.CurrentCharacter.PropertyChanged -= OnCurrentCharacterPropertyChanged;
					previousPlayer.CurrentCharacter = null;
				}

				_centralStructure.Turn();

				foreach (Team team in _teams)
				{
					team.PrepareForNextTurn();
				}
			}
			catch (NotEnoughPlayersException)
			{
			}
			catch (ExecutionEngineException)
			{
			}
			return nextPlayer;
		}

		public void Cancel()
		{
			if (_state != RoundState.Ended)
			{
				State = RoundState.Cancelled;
			}
		}
		#endregion

		#region Private methods

		private void End(Team victoriousTeam, Team otherTeam, bool gameEnded)
		{
			// Ends at most once, and never for a round that was not started or that was cancelled.
			// State is set before RoundEnded is raised, so handlers already see Ended.
			if (State != RoundState.Started)
			{
				return;
			}

			State = RoundState.Ended;
			RoundEndedEventArgs args = new RoundEndedEventArgs(victoriousTeam, otherTeam, gameEnded);
			OnRoundEnded(args);
			if (_currentPlayer != null)
			{
				_currentPlayer.IsTurn = false;
				_currentPlayer.CurrentCharacter.Standby();
				_currentPlayer.CurrentCharacter.PropertyChanged -= OnCurrentCharacterPropertyChanged;
				_currentPlayer.CurrentCharacter = null;
			}
			CurrentPlayer = null;


			foreach (Character character in victoriousTeam.Structure.Characters)
			{
				character.Dance();
			}
		}

		private void SetupTeams()
		{
			_teamStructures.Clear();

			// This is a lifted AND on bool?: null & true and null & null stay null, while null &
			// false gives false, and false stays false after that. So the value is only set when
			// some team lost the previous round. Example: A true and B false gives false.
			bool? teamVictoriousState = null;
			foreach (Team t in _teams)
			{
				t.Structure = new TeamStructure(t);
				t.PrepareForTheRound();
				_teamStructures.Add(t.Structure);
				t.Structure.TeamLost += OnTeamLost;
				teamVictoriousState = teamVictoriousState & t.WasVictorious;
			}
			if(!teamVictoriousState.HasValue)
			{
				ArrayUtils.ShuffleList(ref _teams);
			}
			else
			{
				// The loser of the previous round goes first in the order, so it plays first. The
				// new list holds only these two teams.
				var victoriousTeam = _teams.FirstOrDefault(t => t.WasVictorious.HasValue && t.WasVictorious.Value);
				var defeatedTeam = _teams.FirstOrDefault(t => t.WasVictorious.HasValue && !t.WasVictorious.Value);
				IList<Team> teams = new List<Team>();
				teams.Add(defeatedTeam);
				teams.Add(victoriousTeam);
				_teams = teams;
			}
		}

		private Team SetNextTeam()
		{
			CurrentTeam = _teams[_currentTeamIndex++];

			if (_currentTeamIndex >= _teams.Count)
			{
				_currentTeamIndex = 0;
			}
			return _currentTeam;
		}

		private void OnCurrentCharacterPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
		}

		private void OnTeamLost(object sender, EventArgs e)
		{
			Team lostTeam = ((TeamStructure)sender).Team;
			// Assumes exactly two teams at indices 0 and 1; the winner is whichever of them did
			// not lose.
			Team victoriousTeam = (lostTeam == Teams[0]) ? Teams[1] : Teams[0];
			lostTeam.WasVictorious = false;
			victoriousTeam.WasVictorious = true;
			victoriousTeam.GameScore++;

			// Bo3 ends at two round wins and Bo5 at three. For example, in Bo3 a winner going from
			// 1 to 2 ends the game. Other modes never end the game here.
			bool gameEnded = (_game.GameMode == GameMode.Bo3 && victoriousTeam.GameScore == 2)
				|| (_game.GameMode == GameMode.Bo5 && victoriousTeam.GameScore == 3);
			End(victoriousTeam, lostTeam, gameEnded);
		}

		private void OnRoundEnded(RoundEndedEventArgs args)
		{
			if (RoundEnded != null)
			{
				RoundEnded(this, args);
			}
		}
		#endregion
	}
}
