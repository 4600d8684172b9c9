/*
 * Match model that owns the teams and the round list and moves through Initialized, Started, then
 * Ended or Exit. Callers set the mode options, call Start to check the teams and build the rounds,
 * then call StartNextRound for each round. The game listens to the current round's RoundEnded and
 * ends itself when that round reports the game is over. Next checks that the round is finished and
 * exits the game once it has ended. Ending or exiting detaches every player from its team.
 */
using SOLLETRO.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TheNeighbourhood.GameModel
{
    public class Game : AbstractModel
    {
        /// <summary>
        /// Start throws unless every team has at least this many players.
        /// </summary>
        private const int MIN_PLAYERS_PER_TEAM = 1;

        private int                     _currentRoundIndex;
        private int                     _createdRounds;
        private Round                   _currentRound;

        private IList<Round>            _rounds; 
        private IList<Team>             _teams;

        private GameMode                _gameMode;
        private bool                    _latencyMode;
        private bool                    _mirrorMode;

        private string                  _teamAStructureName;
        private string                  _teamBStructureName;
        private string                  _centralStructureName;

        private IList<string>           _availableBabs;

        private bool                    _isSolo;
        private GameState               _state;

        /// <summary>
        /// Defaults to best of five; the team count and colours come from TNBH.
        /// </summary>
        public Game( bool isSolo )
        {
            _teams = CreateTeams( TNBH.NumberOfTeams );
            _currentRoundIndex = 0;
            _isSolo = isSolo;
            _gameMode = GameMode.Bo5;
            _state = GameState.Initialized;
        }

        public GameState State { get { return _state; } private set { SetField( ref _state, value, () => this.State ); } }
        public IList<Team> Teams { get { return _teams; } private set { SetField( ref _teams, value, () => this.Teams ); } }
        
        /// <summary>
        /// GameMode, LatencyMode and MirrorMode silently ignore writes once the game has left the
        /// Initialized state.
        /// </summary>
        public GameMode GameMode { get { return _gameMode; } set { if ( _state == GameState.Initialized ) SetField( ref _gameMode, value, () => this.GameMode ); } }
        public bool LatencyMode { get { return _latencyMode; } set { if ( _state == GameState.Initialized ) SetField( ref _latencyMode, value, () => this.LatencyMode ); } }

        public bool MirrorMode { get { return _mirrorMode; } set { if ( _state == GameState.Initialized ) SetField( ref _mirrorMode, value, () => this.MirrorMode ); } }

        public string CentralStructureName { get { return _centralStructureName; } set { _centralStructureName = value; } }
        public string TeamAStructureName { get { return _teamAStructureName; } set { _teamAStructureName = value; } }
        public string TeamBStructureName { get { return _teamBStructureName; } set { _teamBStructureName = value; } }

        public IList<string> AvailableBabs { get { return _availableBabs; } set { _availableBabs = value; } }

        public Round CurrentRound { get { return _currentRound; } private set { SetField( ref _currentRound, value, () => this.CurrentRound ); } }

        /// <summary>
        /// TeamA and TeamB assume there are at least two teams.
        /// </summary>
        public Team TeamA { get { return _teams[0]; } }
        public Team TeamB { get { return _teams[1]; } }
        public bool IsSolo { get { return _isSolo; } }

        /// <summary>
        /// Returns false without checking anything if the game has already left Initialized; rounds
        /// are built from the mode in effect at this point.
        /// </summary>
        public bool Start()
        {
            bool ret = false;

            if( _state == GameState.Initialized )
            {
                foreach( Team team in _teams )
                {
                    if( team.Players.Count < MIN_PLAYERS_PER_TEAM )
                    {
                        throw new NotEnoughPlayersException( MIN_PLAYERS_PER_TEAM );
                    }
                }
                _rounds = CreateRounds( _gameMode, _teams );
                State = GameState.Started;

                ret = true;
            }

            return ret;
        }

        public void Exit()
        {
            RemoveTeamsFromPlayers();
            State = GameState.Exit;

            if( _currentRound != null)
            {
                _currentRound.Cancel();
            }
        }

        /// <summary>
        /// Requires a current round that has ended, otherwise it throws; it returns true when play
        /// may continue and false after exiting an ended game.
        /// </summary>
        public bool Next()
        {
            bool ret = false;
            
            if( _currentRound.State != RoundState.Ended )
            {
                throw new WrongStateException();
            }

            if ( State == GameState.Ended )
            {
                Exit();
            }
            else
            {
                ret = true;
            }

            return ret;
        }

        /// <summary>
        /// The previous round's handler is detached first so that an old round cannot end the game.
        /// The new round starts with the highest ProgressionLevel among all players, for example 4
        /// when the levels are 2 and 4. Bo3 and Bo5 hold exactly 3 or 5 rounds, so this may be
        /// called at most that many times; in Infinite mode each call appends one round, so there
        /// is always a next one.
        /// </summary>
        public void StartNextRound()
        {
            if(_currentRound != null)
            {
                _currentRound.RoundEnded -= OnCurrentRoundEnded;
            }

            CurrentRound = _rounds[_currentRoundIndex++];
            int maxProgression = 0;
            foreach( Team team in _teams )
            {
                foreach( Player player in team.Players )
                {
                    maxProgression = Math.Max( maxProgression, player.ProgressionLevel );
                }
            }

            _currentRound.Start( maxProgression );
            _currentRound.RoundEnded += OnCurrentRoundEnded;

            if( _gameMode == GameMode.Infinite )
            {
                _rounds.Add(CreateRound(_teams));
            }
        }

        private void End()
        {
            RemoveTeamsFromPlayers();
            State = GameState.Ended;
        }

        /// <summary>
        /// Walks each team's players backwards because LeaveTeam asks the team to remove the player
        /// from that same list.
        /// </summary>
        private void RemoveTeamsFromPlayers()
        {
            foreach( Team team in _teams )
            {
                for( int i = team.Players.Count - 1; i >= 0; i-- )
                {
                    team.Players[ i ].LeaveTeam();
                }
            }
        }

        private IList<Team> CreateTeams( int amountOfTeams )
        {
            IList<Team> teams = new List<Team>();

            for( int i = 0; i < amountOfTeams; i++ )
            {
                // Team 0 is green and every other team is purple.
                teams.Add( new Team( i == 0 ? "green" : "purple", ColorUtils.UnityToModelColor( TNBH.TeamColors[ i ] ) ) );
            }

            return teams;
        }

        private IList<Round> CreateRounds( GameMode mode, IList<Team> teams )
        {
            IList<Round> rounds = new List<Round>();
            int amountOfRounds = 0;

            switch( mode )
            {
                case GameMode.Bo3:      amountOfRounds = 3; break;

                case GameMode.Bo5:      amountOfRounds = 5; break;

                case GameMode.Infinite: amountOfRounds = 1; break;
            }

            for( int i = 0; i < amountOfRounds; i++ )
            {
                rounds.Add(CreateRound(teams));
            }

            return rounds;
        }

        private Round CreateRound(IList<Team> teams)
        {
            // Round numbers start at 1 and keep counting across rounds appended in Infinite mode.
            return new Round(teams, _createdRounds += 1, this);
        }

        private void OnCurrentRoundEnded( object sender, RoundEndedEventArgs args )
        {
            if(args.GameEnded)
            {
                End();
            }
        }
    }
}
