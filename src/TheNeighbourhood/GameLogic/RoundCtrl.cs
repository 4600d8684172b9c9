/*
 * Runs the turn cycle of the current round: once Initialize subscribes it, it tracks GameCtrl's
 * current round and reacts to that round's CurrentPlayer, CurrentTeam and State changes. When the
 * round starts it builds one structure per team plus a central one, then waits before the first
 * Turn. A turn ends when the fired bullet resolves or the character dies, which arms
 * _detectEndOfTurn; each fixed update CheckForTurnEnd then waits until CanTurn holds, schedules a
 * short delay and calls Turn. A per-turn timeout, players leaving and the central structure's
 * waiting timer also lead into Turn. The round, current team and current player sit in static
 * fields so other code can read them.
 */
using SOLLETRO;
using SOLLETRO.Model;
using SOLLETRO.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using TheNeighbourhood.GameModel;
using UnityEngine;

namespace TheNeighbourhood.GameLogic
{
    public class RoundCtrl : GameBehaviour
    {
        /// <summary>
        /// Static, so listeners need no reference to the instance; OnRoundPropertyChanged raises
        /// this for every round change, after its own handling has run.
        /// </summary>
        public static event PropertyChangedEventHandler RoundPropertyChanged;
        public static event EventHandler SpecialEventStarted;
        public static event EventHandler<CurrentPlayerChangedEventArgs> CurrentPlayerChanged;

        #region Private Members
        /// <summary>
        /// Static state written only by this class: the round by HandleCurrentRoundChange, the team
        /// and player controllers by the CurrentTeam and CurrentPlayer handlers.
        /// </summary>
        private static Round _model;
        private static TeamCtrl _currentTeamCtrl;
        private static PlayerCtrl _currentPlayerCtrl;

        /// <summary>
        /// Pairs each structure with its owning team controller; the central structure is stored
        /// with a null team, which ConsumePowerups skips.
        /// </summary>
        private IList<Tuple<StructureCtrl, TeamCtrl>> _structures;
        private NeutralStructureCtrl _neutralStructure;
        /// <summary>
        /// Holds whichever round timer is pending: the wait before the first turn, the central
        /// structure's waiting timer, or the per-turn timeout; EndTurnDelay cancels it.
        /// </summary>
        private Delay _delay;

        /// <summary>
        /// Armed by DetectTurnEnd once the turn may finish; CheckForTurnEnd polls it every fixed
        /// update until CanTurn also holds.
        /// </summary>
        private bool _detectEndOfTurn;
        private bool _isCurrentPlayerSuiciding;
        /// <summary>
        /// Set when a team loses its last player mid-round; Turn does nothing while it is set,
        /// until OnPlayerJoin finds every team populated again.
        /// </summary>
        private bool _emptyTeam;
        /// <summary>
        /// Non-null while waiting TimeBeforeNextTurn before Turn; bullet state changes are ignored
        /// during that wait.
        /// </summary>
        private Delay _endOfTurnDelay;
        private BulletCtrl _currentBulletCtrl;
        #endregion

        #region Public Properties
        public static TeamCtrl CurrentTeamCtrl { get { return _currentTeamCtrl; } }
        public static PlayerCtrl CurrentPlayerCtrl { get { return _currentPlayerCtrl; } }
        public static Round Model { get { return _model; } }

        /// <summary>
        /// False while any team holds a powerup with BlockTurnEnd, while any structure moves, or
        /// while the current bullet moves; having no bullet yet counts as not moving.
        /// </summary>
        private bool CanTurn
        {
            get
            {
                foreach (Team t in _model.Teams)
                {
                    foreach (Powerup p in t.Powerups)
                    {
                        if (p.BlockTurnEnd)
                            return false;
                    }
                }

                bool anyStructureMoves = false;
                foreach (Tuple<StructureCtrl, TeamCtrl> tuple in _structures)
                {
                    if (tuple.First.IsMoving)
                    {
                        anyStructureMoves = true;
                        break;
                    }
                }

                return (_currentBulletCtrl == null || !_currentBulletCtrl.IsMoving) && !anyStructureMoves;
            }
        }
        #endregion

        #region Events & MonoBehaviour
        /// <summary>
        /// Static events keep their handlers alive, so every subscription is removed here,
        /// otherwise callbacks would still reach this destroyed object.
        /// </summary>
        private void OnDestroy()
        {
            GameCtrl.GamePropertyChanged -= OnGamePropertyChanged;
            TheNeighbourhoodCtrl.ModelReady -= OnNeighbourhoodCtrlModelReady;
            if (TheNeighbourhoodCtrl.Model != null)
            {
                TheNeighbourhoodCtrl.Model.PlayerLeft -= OnPlayerLeft;
                TheNeighbourhoodCtrl.Model.PlayerJoin -= OnPlayerJoin;
            }
            UnsubscribeFromCurrentBullet();
            UnsubscribeFromModel();
            UnsubscribeFromCurrentPlayer();
            UnsubscribeFromTeams();
        }
        #endregion

        #region AbstractGameBehaviour Override
        public override void VFixedUpdate()
        {
            base.VFixedUpdate();
            CheckForTurnEnd();
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Must run before the game's round changes, since HandleCurrentRoundChange, which sets
        /// _model, is only reached through this subscription.
        /// </summary>
        public void Initialize()
        {
            GameCtrl.GamePropertyChanged += OnGamePropertyChanged;
            TheNeighbourhoodCtrl.ModelReady += OnNeighbourhoodCtrlModelReady;
        }

        /// <summary>
        /// Runs when the round enters Started. For each team, index i takes the i-th "Team spawn"
        /// object, so a shortage of spawn points is only logged here. Each structure is flipped
        /// when placed on the negative x side, set up with the progression's allowed list and
        /// registered with GameManager.
        /// </summary>
        public void GenerateStructures()
        {
            int progression = _model.ProgressionLevel;

            bool mirrorMode = _model.Game.MirrorMode;
            string teamAStructure = _model.Game.TeamAStructureName;
            string teamBStructure = _model.Game.TeamBStructureName;
            string centralStructure = _model.Game.CentralStructureName;

            GameObject[] spawnPoints = GameObject.FindGameObjectsWithTag("Team spawn");
            if (spawnPoints.Length < _model.Teams.Count)
                SOLLETROLogger.Error("There is not enough spawn points available.", this);

            _structures = new List<Tuple<StructureCtrl, TeamCtrl>>();

            // Holds the name of the structure made in the previous iteration, which is team A's
            // when the mirror branch runs for team B.
            string nameTeamA = null;
            for (int i = 0; i < _model.Teams.Count; i++)
            {
                Team t = _model.Teams[i];
                t.HadAPowerup += OnTeamHadAPowerup;
                t.PropertyChanged += OnTeamPropertyChanged;

                TeamCtrl tCtrl = TheNeighbourhoodCtrl.FindSingleControllerOf<Team, TeamCtrl>(t);

                // Traced: i 0 with teamAStructure "X" gives "X"; i 1 in mirror mode gives team A's
                // actual name, even when teamBStructure is set; i 1 without mirroring but with "Y"
                // gives "Y"; anything else gives null, and GetNewStructure then picks at random.
                string structureName = teamAStructure != null && i == 0 ? teamAStructure : // If there is a Team A structure, use it
                    mirrorMode && nameTeamA != null ? nameTeamA : // If mirroring, reuse the structure of Team A
                    teamBStructure != null && i == 1 ? teamBStructure : // If it's Team B and there is a Team B structure, use it
                    null; // Random structure

                TeamStructureCtrl sCtrl = CreateStructureAt<TeamStructureCtrl>(spawnPoints[i].transform, structureName);
                // Already stripped of "(Clone)" by GetNewStructure, so the mirrored team can load
                // the same resource by this name.
                nameTeamA = sCtrl.name;
                // Mathf.Sign returns 1 for 0, so a spawn point exactly at x 0 is not flipped; only
                // a negative x flips.
                bool shouldMirror = Mathf.Sign(spawnPoints[i].transform.position.x) < 0;

                if (shouldMirror)
                    sCtrl.VFlip();

                IList<string> availableBabs = new List<string>();
                // Same lookup on every iteration; when no combination matches the progression
                // level, the timeout is forced on and the list stays empty.
                TNBH.ProgressionCombination combination = TNBH.Progression.FirstOrDefault(c => c.progressionLevel == progression);

                if (combination != null)
                {
                    availableBabs = combination.availableBabs;
                    _model.HasTimeout = combination.hasTimeout;
                }
                else
                {
                    _model.HasTimeout = true;
                }

                // An empty list, from a missing combination or one that lists nothing, falls back
                // to the game's own list.
                if (availableBabs.Count == 0)
                {
                    availableBabs = _model.Game.AvailableBabs;
                }

                sCtrl.Setup(tCtrl.Model.Structure, spawnPoints[i].GetComponent<StructureSpawnPoint>(), shouldMirror, _model.Game.LatencyMode, availableBabs);
                tCtrl.StructureCtrl = sCtrl;
                _structures.Add(new Tuple<StructureCtrl, TeamCtrl>(sCtrl, tCtrl));

                GameManager.instance.RegisterBehaviour(sCtrl.gameObject);
            }

            Transform neutralSpawn = GameObject.FindGameObjectWithTag("Neutral spawn").transform;
            NeutralStructureCtrl neutralCtrl = CreateStructureAt<NeutralStructureCtrl>(neutralSpawn, centralStructure);
            neutralCtrl.Setup();
            _model.CentralStructure = neutralCtrl.Model as NeutralStructure;

            // The null team marks the central structure.
            _structures.Add(new Tuple<StructureCtrl, TeamCtrl>(neutralCtrl, null));
            GameManager.instance.RegisterBehaviour(neutralCtrl.gameObject);
            _neutralStructure = neutralCtrl;        
        }
        /// <summary>
        /// A premium name requested without premium access is replaced by null, so a random allowed
        /// structure is used instead; parenting keeps the structure attached to its spawn point.
        /// </summary>
        private T CreateStructureAt<T>(Transform spawnPoint, string name) where T : StructureCtrl
        {
            if (TNBH.IsPremium(name) && !AirConsoleCtrl.IsPremium)
                name = null;
            
            T structure = GetNewStructure<T>(name);

            structure.transform.position = spawnPoint.position;
            structure.transform.parent = spawnPoint;

            return structure;
        }

        /// <summary>
        /// A named request loads "Structures/&lt;name&gt;" directly. A null name loads every T
        /// under "Structures", drops premium entries unless premium access is on, and picks one;
        /// Random.Range with int bounds excludes the maximum, so with 4 candidates the index is 0
        /// to 3.
        /// </summary>
        private T GetNewStructure<T>(string name) where T : StructureCtrl
        {
            const string rootPath = "Structures";

            T structurePrefab = null;
            string namedPath = rootPath + (name != null ? "/" + name : string.Empty);

            if (name != null)
            {
                structurePrefab = Resources.Load<T>(namedPath);
            }
            else
            {
                T[] structures = Resources.LoadAll<T>(rootPath);
                structures = structures
                    .Where(s => !TNBH.IsPremium(s.name) || (TNBH.IsPremium(s.name) && AirConsoleCtrl.IsPremium))
                    .ToArray();
                
                structurePrefab = structures[UnityEngine.Random.Range(0, structures.Length)];
            }

            if (structurePrefab == null)
                SOLLETROLogger.Error(string.Format("There is no structure of type {0} at the given path: {1}.", typeof(T), namedPath), this);

            T structure = GameObject.Instantiate(structurePrefab.gameObject).GetComponent<T>();
            // Instantiate appends "(Clone)" to the name; removing it makes the name match the
            // resource name used for mirroring and for SendData.
            structure.name = structure.name.Replace("(Clone)", string.Empty);

            return structure;
        }

        /// <summary>
        /// Cancels both pending timers and detaches the team handlers; statistics go out only for
        /// rounds that finished normally and are not solo.
        /// </summary>
        public void End(bool notCancelled)
        {
            EndTurnDelay();
            EndTurnDetectionDelay();
            UnsubscribeFromTeams();

            if (notCancelled && !_model.Game.IsSolo)
                SendData();
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Advances the round unless a team is empty. A suiciding current player gets the character
        /// killed instead of a direct _model.Turn. A positive waiting timer from the central
        /// structure raises SpecialEventStarted, cancels both timers and waits first; after the
        /// wait, CanTurn is checked again and detection re-armed if it fails.
        /// </summary>
        private void Turn()
        {
            if (_emptyTeam)
                return;

            UnsubscribeFromCurrentBullet();
            _detectEndOfTurn = false;

            if (_isCurrentPlayerSuiciding)
            {
                _currentPlayerCtrl.CharacterCtrl.Die();
            }
            else
            {
                float waitingTimer = _neutralStructure.GetWaitingTimer();
                if (waitingTimer > 0)
                {
                    OnRoundSpecialEventStarted();
                    EndTurnDelay();
                    EndTurnDetectionDelay();
                    _delay = TimerUtil.instance.CreateDelay(waitingTimer, () =>
                    {
                        if (CanTurn)
                            _model.Turn();
                        else
                            DetectTurnEnd();
                    });
                }
                else
                {
                    _model.Turn();
                }
            }
        }

        /// <summary>
        /// Arms detection only during a Started round, so no turn end can be scheduled after the
        /// round has ended or been cancelled.
        /// </summary>
        private void DetectTurnEnd()
        {
            if (_model.State != RoundState.Started)
            {
                _detectEndOfTurn = false;
                return;
            }

            _detectEndOfTurn = true;
        }

        /// <summary>
        /// Every other team is marked as attacked before the current team records its attack.
        /// </summary>
        private void OnAttackOccured()
        {
            foreach (Team team in Model.Teams)
            {
                if (team != _currentTeamCtrl.Model)
                    team.IsAttacked();
            }

            _currentTeamCtrl.Model.Attack();
        }

        /// <summary>
        /// With no round yet the flag is still false, so CanTurn is never read without a model.
        /// </summary>
        private void CheckForTurnEnd()
        {
            if (_model != null && _model.State != RoundState.Started)
            {
                _detectEndOfTurn = false;
                return;
            }

            if (_detectEndOfTurn && CanTurn)
            {
                // Cleared before scheduling so the next fixed update does not create a second
                // delay.
                _detectEndOfTurn = false;
                _endOfTurnDelay = TimerUtil.instance.CreateDelay(TNBH.TimeBeforeNextTurn, () =>
                {
                    _endOfTurnDelay = null;

                    // Checked again after TimeBeforeNextTurn because a structure or powerup may
                    // have started blocking during the wait; detection is then re-armed and
                    // polling resumes.
                    if (CanTurn)
                        Turn();
                    else
                        DetectTurnEnd();
                });
            }
        }

        /// <summary>
        /// On each player change, the current player's team uses its Aggressive powerups and every
        /// other team its Defensive ones; the null-team central entry is skipped.
        /// </summary>
        private void ConsumePowerups()
        {
            foreach (Tuple<StructureCtrl, TeamCtrl> tuple in _structures)
            {
                TeamCtrl tCtrl = tuple.Second;
                if (tCtrl == null) continue;

                if (_model.CurrentPlayer.Team == tCtrl.Model)
                    tCtrl.UsePowerups(PowerupType.Aggressive);
                else
                    tCtrl.UsePowerups(PowerupType.Defensive);
            }
        }

        /// <summary>
        /// Replaces any pending timer; on expiry the turn counts as missed. Without a timeout no
        /// timer runs, and Cooldown keeps the MaxTurnTime value that EndTurnDelay wrote.
        /// </summary>
        private void SetNewDelay()
        {
            EndTurnDelay();

            if (_model.HasTimeout)
            {
                _delay = TimerUtil.instance.CreateDelay(TNBH.MaxTurnTime, () =>
                {
                    MissTurn();
                }, (t) =>
                {
                    // Progress callback copies the timer's value into the round's Cooldown on each
                    // update.
                    _model.Cooldown = t;
                });
            }
        }

        /// <summary>
        /// Resets Cooldown to MaxTurnTime only when a timer was actually pending.
        /// </summary>
        private void EndTurnDelay()
        {
            if (_delay != null)
            {
                TimerUtil.instance.RemoveDelay(_delay, false);
                _delay = null;
                _model.Cooldown = TNBH.MaxTurnTime;
            }
        }

        /// <summary>
        /// Also clears the flag so a cancelled wait is not rescheduled by CheckForTurnEnd.
        /// </summary>
        private void EndTurnDetectionDelay()
        {
            if (_endOfTurnDelay != null)
            {
                TimerUtil.instance.RemoveDelay(_endOfTurnDelay, false);
                _endOfTurnDelay = null;
                _detectEndOfTurn = false;
            }
        }

        private void MissTurn()
        {
            EventsLogger.LogEvent(string.Format("Turn missed from player {0}", _model.CurrentPlayer.Id));
            Turn();
        }

        /// <summary>
        /// Detaches from the previous round first so only the new round's changes reach
        /// OnRoundPropertyChanged.
        /// </summary>
        private void HandleCurrentRoundChange()
        {
            UnsubscribeFromModel();
            _model = GameCtrl.Model.CurrentRound;
            _model.PropertyChanged += OnRoundPropertyChanged;
        }

        /// <summary>
        /// Order matters: detach from the old player, attach to the new one, reload its character,
        /// notify listeners, apply powerups, then start the turn timeout. With no current player it
        /// returns after detaching, and _currentPlayerCtrl still refers to the previous controller.
        /// </summary>
        private void HandleCurrentPlayerChanged()
        {
            UnsubscribeFromCurrentPlayer();

            if (_model.CurrentPlayer == null)
                return;

            _currentPlayerCtrl = TheNeighbourhoodCtrl.FindSingleControllerOf<Player, PlayerCtrl>(_model.CurrentPlayer);
            _currentPlayerCtrl.CharacterCtrl.Model.PropertyChanged += OnCurrentCharacterPropertyChanged;
            _currentPlayerCtrl.Fired += OnCurrentPlayerFired;
            _currentPlayerCtrl.CharacterCtrl.Reload();

            CurrentPlayerChangedEventArgs args = new CurrentPlayerChangedEventArgs(_currentPlayerCtrl, _currentPlayerCtrl.CharacterCtrl);
            OnCurrentPlayerChanged(args);

            ConsumePowerups();
            SetNewDelay();
        }

        private void HandleCurrentTeamChanged()
        {
            _currentTeamCtrl = TheNeighbourhoodCtrl.FindSingleControllerOf<Team, TeamCtrl>(_model.CurrentTeam);
        }

        private void HandleRoundStateChanged()
        {
            // Started builds the structures and delays the first Turn by TimeBeforePlaying, plus
            // TutorialDisplayDuration when the progression level has a combination; Ended puts the
            // current player on standby and sends statistics; Cancelled ends without them.
            switch (_model.State)
            {
                case RoundState.Started:
                    GenerateStructures();
                    TNBH.ProgressionCombination combination = TNBH.Progression.FirstOrDefault(c => c.progressionLevel == _model.ProgressionLevel);
                    float delay = TNBH.TimeBeforePlaying + (combination != null ? TNBH.TutorialDisplayDuration : 0);
                    _delay = TimerUtil.instance.CreateDelay(delay, () =>
                    {
                        Turn();
                    });

                    _isCurrentPlayerSuiciding = false;

                    break;

                case RoundState.Ended:
                    _currentPlayerCtrl.Standby(false);
                    End(true);
                    break;

                case RoundState.Cancelled:
                    End(false);
                    break;
            }
        }

        private void UnsubscribeFromModel()
        {
            if (_model != null)
                _model.PropertyChanged -= OnRoundPropertyChanged;
        }

        private void UnsubscribeFromCurrentPlayer()
        {
            if (_currentPlayerCtrl != null)
            {
                _currentPlayerCtrl.Fired -= OnCurrentPlayerFired;
                if (_currentPlayerCtrl.CharacterCtrl != null)
                    _currentPlayerCtrl.CharacterCtrl.Model.PropertyChanged -= OnCurrentCharacterPropertyChanged;
            }
        }

        private void UnsubscribeFromCurrentBullet()
        {
            if (_currentBulletCtrl != null)
            {
                _currentBulletCtrl.IsCurrent = false;
                _currentBulletCtrl.Model.PropertyChanged -= OnCurrentBulletPropertyChanged;
            }
        }

        private void UnsubscribeFromTeams()
        {
            if (_model == null)
                return;

            foreach (Team team in _model.Teams)
            {
                team.HadAPowerup -= OnTeamHadAPowerup;
                team.PropertyChanged -= OnTeamPropertyChanged;
            }
        }

        /// <summary>
        /// Reports the structures of the first two teams: the structure of whichever team has
        /// WasVictorious true becomes winner and the other looser; if neither won, both stay empty.
        /// The JSON is built by string concatenation, ASCII-encoded and sent as a POST through WWW
        /// with a JSON content type.
        /// </summary>
        private void SendData()
        {
            Team teamA = _model.Teams[0];
            Team teamB = _model.Teams[1];
            string structureA = teamA.Structure.Name;
            string structureB = teamB.Structure.Name;
            string central = _model.CentralStructure.Name;

            string winner = string.Empty;
            string looser = string.Empty;
            if (teamA.WasVictorious == true)
            {
                winner = structureA;
                looser = structureB;
            }
            else if (teamB.WasVictorious == true)
            {
                winner = structureB;
                looser = structureA;
            }

            var json =  @"{"
            +@"""winner"":"""+winner+@""","
            +@"""looser"":"""+looser+@""","
            +@"""central"":"""+central+@""","
            +@"""version"":"""+TNBH.Version+@""""
            +@"}";

            var headers = new Dictionary<string, string>();
            headers.Add("Content-Type", "application/json");

            byte[] pData = Encoding.ASCII.GetBytes(json.ToCharArray());
            var www = new WWW("https://stats.example/api/v1/stats", pData, headers);
        }
        #endregion

        #region Events Handling
        /// <summary>
        /// The bullet is captured when the powerup arrives, so "rainofbombs" stops only that bullet
        /// being current 3 timer units later, even if another bullet has become current by then.
        /// </summary>
        private void OnTeamHadAPowerup(object sender, HadAPowerupEventArgs e)
        {
            BulletCtrl expiringBullet = _currentBulletCtrl;
            if (e.Powerup.Identifier == "rainofbombs")
            {
                TimerUtil.instance.CreateDelay(3, () =>
                {
                    if (expiringBullet != null)
                        expiringBullet.IsCurrent = false;
                });
            }
        }

        /// <summary>
        /// Outside InGame the flag is simply cleared. In game, play resumes with Turn only once
        /// every team has at least one player.
        /// </summary>
        private void OnPlayerJoin(object sender, PlayerJoinEventArgs e)
        {
            if (TheNeighbourhoodCtrl.Model.State != TheNeighbourhoodState.InGame)
            {
                _emptyTeam = false;
                return;
            }

            if (_emptyTeam)
            {
                bool enoughPlayers = true;
                foreach (Team team in _model.Teams)
                {
                    if (team.Players.Count <= 0)
                        enoughPlayers = false;
                }

                if (enoughPlayers)
                {
                    _emptyTeam = false;
                    Turn();
                }
            }
        }

        /// <summary>
        /// A team left with no players pauses turns; if the leaver is the current player and
        /// turn-end detection is not yet armed, the turn is forfeited at once.
        /// </summary>
        private void OnPlayerLeft(object sender, PlayerLeftEventArgs e)
        {
            if (_model != null && _model.State == RoundState.Started)
            {
                if (e.Team != null && e.Team.Players.Count == 0)
                    _emptyTeam = true;

                if (e.Player == _model.CurrentPlayer && !_detectEndOfTurn)
                    MissTurn();
            }
        }

        private void OnRoundSpecialEventStarted()
        {
            if (SpecialEventStarted != null)
                SpecialEventStarted(this, EventArgs.Empty);
        }

        /// <summary>
        /// Dispatches first, so static listeners see this controller's state already updated, for
        /// example CurrentPlayerCtrl.
        /// </summary>
        private void OnRoundPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == AbstractModel.GetPropertyName<Player>(() => _model.CurrentPlayer))
                HandleCurrentPlayerChanged();
            else if (e.PropertyName == AbstractModel.GetPropertyName<Team>(() => _model.CurrentTeam))
                HandleCurrentTeamChanged();
            else if (e.PropertyName == AbstractModel.GetPropertyName<RoundState>(() => _model.State))
                HandleRoundStateChanged();

            if (RoundPropertyChanged != null)
                RoundPropertyChanged(sender, e);
        }

        private void OnTeamPropertyChanged(object sender, PropertyChangedEventArgs e)
        {

        }

        /// <summary>
        /// Cancelling the timeout stops the shooter being timed out while the bullet is in flight;
        /// the bullet is then tracked until it resolves.
        /// </summary>
        private void OnCurrentPlayerFired(object sender, PlayerFiredEventArgs e)
        {
            EventsLogger.LogEvent(string.Format("Player {0} fired.", _model.CurrentPlayer.Id));

            OnAttackOccured();
            EndTurnDelay();

            _isCurrentPlayerSuiciding = e.IsASuicide;
            _currentBulletCtrl = e.BulletCtrl;
            _currentBulletCtrl.IsCurrent = true;
            _currentBulletCtrl.Model.PropertyChanged += OnCurrentBulletPropertyChanged;
        }

        private void OnCurrentBulletPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Ignored while a next-turn wait is pending. Destroyed and Failed arm detection;
            // Landed arms it only for bullets that do not expire.
            if (_endOfTurnDelay == null && e.PropertyName == AbstractModel.GetPropertyName<BulletState>(() => _currentBulletCtrl.Model.State))
            {
                switch (_currentBulletCtrl.Model.State)
                {
                    case BulletState.Destroyed:
                    case BulletState.Failed:
                        DetectTurnEnd();
                        break;
                    case BulletState.Landed:
                        if (!_currentBulletCtrl.Model.Expires)
                            DetectTurnEnd();
                        break;
                }
            }
        }

        /// <summary>
        /// Removing before adding keeps a single subscription when ModelReady is raised more than
        /// once.
        /// </summary>
        private void OnNeighbourhoodCtrlModelReady(object sender, ModelReadyEventArgs e)
        {
            e.Model.PlayerLeft -= OnPlayerLeft;
            e.Model.PlayerJoin -= OnPlayerJoin;
            e.Model.PlayerLeft += OnPlayerLeft;
            e.Model.PlayerJoin += OnPlayerJoin;
        }

        private void OnGamePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == AbstractModel.GetPropertyName<Round>(() => GameCtrl.Model.CurrentRound))
                HandleCurrentRoundChange();
        }

        /// <summary>
        /// Dead cancels the timeout and arms turn-end detection; Suicide only marks the player, so
        /// the next Turn kills the character instead of advancing the round.
        /// </summary>
        private void OnCurrentCharacterPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Character character = (Character)sender;
            if (e.PropertyName == AbstractModel.GetPropertyName<CharacterState>(() => character.State))
            {
                switch (character.State)
                {
                    case CharacterState.Dead:
                        EndTurnDelay();
                        DetectTurnEnd();
                        break;
                    case CharacterState.Suicide:
                        _isCurrentPlayerSuiciding = true;
                        break;
                }
            }
        }
        #endregion

        #region Events Launching
        private void OnCurrentPlayerChanged(CurrentPlayerChangedEventArgs e)
        {
            if (CurrentPlayerChanged != null)
                CurrentPlayerChanged(this, e);
        }
        #endregion
    }
}
