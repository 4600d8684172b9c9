/*
 * Top-level model that tracks the application state (Menu, GameCreation, InGame), the joined
 * players, the created games and the current game. CreateGame works only from Menu and makes the
 * new game current. Setting CurrentGame moves the PropertyChanged subscription to the new game, so
 * that game's Started and Exit states switch this model to InGame or back to Menu. AddPlayer takes
 * a colour from a static pool shared by every instance and, while in game, places a teamless
 * player in the smallest team; RemovePlayer puts the colour back. Both raise PlayerJoin or
 * PlayerLeft before announcing a Players change.
 */
using SOLLETRO.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TheNeighbourhood.GameModel
{
	public class TheNeighbourhood : AbstractModel
	{
		private TheNeighbourhoodState _state;
		private IList<Player> _players;
		private IList<Game> _games;

		private Game _currentGame;
		/// <summary>
		/// Static, so every instance shares one pool, and each new instance's constructor replaces
		/// it with the list passed in. Colours are removed when handed out and re-added on removal,
		/// so the list must be mutable.
		/// </summary>
		private static IList<Color> _availableColors;

		#region Constructors

		public TheNeighbourhood(IList<Color> playerColors)
		{
			_availableColors = playerColors;
			_players         = new List<Player>();
			_games           = new List<Game>();

			// Starting in Menu is what lets the first CreateGame call succeed.
			State            = TheNeighbourhoodState.Menu;
		}

		#endregion Constructors

		#region Events

		public event EventHandler<PlayerLeftEventArgs> PlayerLeft;

		public event EventHandler<PlayerJoinEventArgs> PlayerJoin;

		#endregion Events

		#region Properties
		
		public TheNeighbourhoodState State
        {
			get                   {	return _state;		}
            set                   { SetField(ref _state, value, () => State); }
        }
		
		public IList<Player> Players
        {
			get                   {	return _players;    }
        }
		
		public IList<Game> Games
        {
			get                   {	return _games;      }
        }

        public Game CurrentGame
        {
			get                   {	return _currentGame;}
			set 
			{
				// The old game is detached before the field changes and the new one attached
				// after, so only the current game drives State. The value must be non-null,
				// because SubscribeToCurrentGame dereferences it without a check.
				UnsubscribeFromCurrentGame();
				SetField(ref _currentGame, value, () => CurrentGame);
				SubscribeToCurrentGame();
			}
        }

		#endregion Properties

		#region Methods

		#region Game
		/// <summary>
		/// Creates a game if can be created
		/// </summary>
		public bool CreateGame(bool isSolo, bool changeState = true)
		{
			// In GameCreation or InGame this returns false and no game is created or added.
			if (_state != TheNeighbourhoodState.Menu)
				return false;

			Game game = new Game(isSolo);

			_games.Add(game);

			CurrentGame = game;

			// With changeState false the state stays Menu, so a later CreateGame call still passes
			// the check above.
			if(changeState)
				State = TheNeighbourhoodState.GameCreation;

			return true;
		}
		#endregion Game

		#region Players
		/// <summary>
        /// Adds a player
        /// </summary>
        public bool AddPlayer(Player player)
        {
            // Check if the player already exists
            IEnumerable<Player> players = _players.Where(p => p.Id == player.Id);
            // A player whose Id is already present is rejected before any side effect, so it keeps
            // its current team and colour.
            if (players.ToList().Count > 0)
                return false;

            // Menu: the player leaves any team. GameCreation: its team is left as it is. InGame: a
            // teamless player joins the team with the fewest players, and ties go to the earlier
            // team because OrderBy is stable. For example, teams with 2 and 1 players send it to
            // the second. With no teams, FirstOrDefault gives null and the player stays teamless.
            switch (_state)
            {
                case TheNeighbourhoodState.Menu:
                    player.LeaveTeam();
                    break;

                case TheNeighbourhoodState.GameCreation:
                    break;

                case TheNeighbourhoodState.InGame:

                    if (!player.HasTeam)
                    {
                        // Try to get the smallest team to join it

                        Team smallestTeam = _currentGame.Teams.OrderBy(t => t.Players.Count).FirstOrDefault();
                        if (smallestTeam != null)
                            player.JoinTeam(smallestTeam);
                    }
                    break;

                default:
                    break;
            }

            // Every accepted player gets a colour from the pool, or White when the pool is empty.
            player.Color = GetAvailableColor();
            
            _players.Add(player);

            // PlayerJoin is raised only after the player is in Players, so handlers already see it
            // in the list.
            PlayerJoinEventArgs args = new PlayerJoinEventArgs(player);
            OnPlayerJoin(args);

            OnPropertyChanged(() => Players);
            return true;
        }

		/// <summary>
		/// Remove a player from the model
		/// </summary>
		public bool RemovePlayer(Player player)
		{
			// When the player is not in the list, nothing else happens and false is returned.
			bool result = _players.Remove(player);

			if (result)
			{
				// The team is read before LeaveTeam, so PlayerLeftEventArgs carries the team the
				// player was in.
				Team team = player.Team;

				// White is the fallback for an empty pool, so it is not put back. Any other colour
				// returns to the pool for the next player who joins.
				if (!player.Color.Equals(Color.White))
					_availableColors.Add(player.Color);

				player.LeaveTeam();

				PlayerLeftEventArgs args = new PlayerLeftEventArgs(player, team);
				OnPlayerLeft(args);

				OnPropertyChanged(() => Players);
			}

			return result;
		}
		#endregion Players

		/// <summary>
		/// Picks a random entry and removes it from the pool. For example, with 3 colours Next(0,
		/// 3) gives an index from 0 to 2. A new Random is created on each call.
		/// </summary>
		public Color GetAvailableColor()
        {
			if (_availableColors.Count > 0)
			{
				Random rand = new Random();
				int index = rand.Next(0, _availableColors.Count);

				Color color = _availableColors[index];

				_availableColors.RemoveAt(index);

				return color;
			}

			return Color.White;
        }

		public bool TryGetPlayer(out Player player, string id)
        {
			// SingleOrDefault throws if more than one player shares the id. AddPlayer's duplicate
			// check keeps ids unique within this list.
			player = _players.SingleOrDefault(p => p.Id == id);
			return player != null;
        }

		#region Game Event Handlers
		private void SubscribeToCurrentGame()
		{
			_currentGame.PropertyChanged += OnCurrentGamePropertyChanged;
		}

		private void UnsubscribeFromCurrentGame()
		{
			if(_currentGame != null)
				_currentGame.PropertyChanged -= OnCurrentGamePropertyChanged;
		}

		private void OnCurrentGamePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Only the current game's State property matters here; other property changes are
			// ignored.
			if (e.PropertyName == GetPropertyName(() => _currentGame.State))
			{
				switch (_currentGame.State)
				{
					case GameState.Started:
						OnGameStarted();
						break;

					case GameState.Exit:
						OnGameExit();
						break;

					default:
						break;
				}
			}
		}

		private void OnGameExit()
		{
			State = TheNeighbourhoodState.Menu;
		}

		private void OnGameStarted()
		{
			State = TheNeighbourhoodState.InGame;
		}
		#endregion Game Event Handlers

		private void OnPlayerJoin(PlayerJoinEventArgs args)
		{
			EventHandler<PlayerJoinEventArgs> handler = PlayerJoin;
			if (handler != null)
			{
				handler(this, args);
			}
		}

		private void OnPlayerLeft(PlayerLeftEventArgs args)
		{
			EventHandler<PlayerLeftEventArgs> handler = PlayerLeft;
			if (handler != null)
			{
				handler(this, args);
			}
		}

		#endregion Methods
	}
}
