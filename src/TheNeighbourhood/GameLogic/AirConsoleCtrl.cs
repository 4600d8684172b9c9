/*
 * Bridges AirConsole phone controllers and the game: each controller's JSON input becomes a game
 * action, and game state changes are pushed back to the phones as JSON messages. Device ids map to
 * PlayerCtrl instances in _players. A player who disconnects is kept with their team in
 * _disconnectedPlayers, so reconnecting with the same device id restores them. Subscriptions to
 * the round, the current player and the neighbourhood model drive which view each phone shows.
 * Persistent AirConsole data stores each player's progression level, and the highest level among
 * connected players is sent to all phones.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using SOLLETRO;
using SOLLETRO.Model;
using SOLLETRO.Utils;
using NDream.AirConsole;
using Newtonsoft.Json.Linq;
using TheNeighbourhood.GameModel;
using UnityEngine;
using UnityEngine.Audio;

namespace TheNeighbourhood.GameLogic
{
    /// <summary>
    /// Initialize must run before any device event arrives, because it creates both dictionaries
    /// that the connect, disconnect and message handlers read.
    /// </summary>
    public class AirConsoleCtrl : GameBehaviour
    {
        #region Public Methods
            
        /// <summary>
        /// True when AirConsole reports at least one premium device among those connected.
        /// </summary>
        public static bool IsPremium
        {
            get
            {
                return AirConsole.instance.GetPremiumDeviceIds().Count > 0;
            }
        }
            
        /// <summary>
        /// Keeps both controllers, creates fresh player tables and subscribes to AirConsole and
        /// game events; OnDestroy removes these same handlers.
        /// </summary>
        public void Initialize(TheNeighbourhoodCtrl theNeighbourhoodCtrl, GameCtrl gameCtrl)
        {
            _neighbourhoodCtrl = theNeighbourhoodCtrl;
            _gameCtrl = gameCtrl;
            _players = new Dictionary<int, PlayerCtrl>();
            _disconnectedPlayers = new Dictionary<int, Tuple<PlayerCtrl, Team>>();

            // AirConsole handlers are attached only when the component is enabled, while the
            // static game events below are always attached.
            if(AirConsole.instance.enabled)
            {
                AirConsole.instance.onMessage += OnMessage;
                AirConsole.instance.onConnect += OnConnect;
                AirConsole.instance.onDisconnect += OnDisconnect;
                AirConsole.instance.onAdShow += OnAdShow;
                AirConsole.instance.onAdComplete += OnAdComplete;
                AirConsole.instance.onPersistentDataLoaded += OnPlayerProgressionLoaded;
                AirConsole.instance.onPremium += OnPremiumDetected;
            }

            // These are static events, so they must be detached in OnDestroy or the destroyed
            // instance would keep receiving them.
            TheNeighbourhoodCtrl.ModelReady += OnNeighbourhoodCtrlModelReady;
            RoundCtrl.CurrentPlayerChanged += OnCurrentPlayerChanged;
            RoundCtrl.RoundPropertyChanged += OnRoundPropertyChanged;
        }
        #endregion
        
        #region UnityCalls
            
        /// <summary>
        /// Detaches every handler added in Initialize, plus the neighbourhood model and current
        /// player handlers added later.
        /// </summary>
        private void OnDestroy()
        {
            if(AirConsole.instance != null)
            {
                AirConsole.instance.onMessage -= OnMessage;
                AirConsole.instance.onConnect -= OnConnect;
                AirConsole.instance.onDisconnect -= OnDisconnect;
                AirConsole.instance.onAdShow -= OnAdShow;
                AirConsole.instance.onAdComplete -= OnAdComplete;
                AirConsole.instance.onPersistentDataLoaded -= OnPlayerProgressionLoaded;
                AirConsole.instance.onPremium -= OnPremiumDetected;
            }

            TheNeighbourhoodCtrl.ModelReady -= OnNeighbourhoodCtrlModelReady;
            RoundCtrl.CurrentPlayerChanged -= OnCurrentPlayerChanged;
            RoundCtrl.RoundPropertyChanged -= OnRoundPropertyChanged;
            // The model PropertyChanged handler is only attached once ModelReady has fired, so the
            // model may still be null here.
            if(TheNeighbourhoodCtrl.Model != null)
            {
                TheNeighbourhoodCtrl.Model.PropertyChanged -= OnNeighbourhoodCtrlModelPropertyChanged;
            }

            // Releases the current player's PropertyChanged handler so the player model does not
            // keep calling into this destroyed object.
            UnsubscribeFromCurrentPlayer();
        }
        
        #endregion
        #region Launchscreen handling

        /// <summary>
        /// Routes one controller message to handlers by key. Each key is checked on its own, so a
        /// message carrying several keys runs all the matching actions in the order below, and most
        /// handlers act only when their flag is true.
        /// </summary>
        private void DoAction(PlayerCtrl player, JToken data)
        {
            if (data["launcher"] != null)
            {
                ActionLauncher(player, data["launcher"]);
            }
            if (data["buttontrigger"] != null)
            {
                ActionTrigger(player, (bool)data["buttontrigger"]);
            }
            if (data["buttonsuicide"] != null)
            {
                ActionSuicide(player, (bool)data["buttonsuicide"]);
            }

            if (data["buttonexit"] != null)
            {
                ActionExit(player, (bool)data["buttonexit"]);
            }
            if (data["buttonsolo"] != null)
            {
                ActionSolo(player, (bool)data["buttonsolo"]);
            }
            if (data["buttongamemodebo3"] != null)
            {
                ActionButtonSelectGameMode(player, GameMode.Bo3, (bool)data["buttongamemodebo3"]);
            }
            if (data["buttongamemodebo5"] != null)
            {
                ActionButtonSelectGameMode(player, GameMode.Bo5, (bool)data["buttongamemodebo5"]);
            }
            if (data["buttongamemodeinfinite"] != null)
            {
                ActionButtonSelectGameMode(player, GameMode.Infinite, (bool)data["buttongamemodeinfinite"]);
            }
            if (data["buttongamemodehighlatency"] != null)
            {
                ActionButtonSetLatencyMode(player, (bool)data["buttongamemodehighlatency"]);
            }
            if (data["buttongamemodemirror"] != null)
            {
                ActionButtonSetMirrorMode(player, (bool)data["buttongamemodemirror"]);
            }

            if (data["buttonstartgame"] != null)
            {
                ActionButtonStart(player, (bool)data["buttonstartgame"]);
            }
            if (data["buttoncreategame"] != null)
            {
                ActionButtonCreate(player, (bool)data["buttoncreategame"]);
            }

            if (data["buttonjointeam1"] != null)
            {
                ActionButtonJoinTeam(player, 0, (bool)data["buttonjointeam1"]);
            }
            if (data["buttonjointeam2"] != null)
            {
                ActionButtonJoinTeam(player, 1, (bool)data["buttonjointeam2"]);
            }

            if (data["buttonstructures"] != null)
            {
                ActionStructures(player, (bool)data["buttonstructures"]);
            }
            if (data["buttonexitstructures"] != null)
            {
                ActionStructuresExit(player, (bool)data["buttonexitstructures"]);
            }
            
            // Direction keys are tested for true here, so a false value (button released) sends
            // nothing to the structures view.
            if(data["buttonup"] != null && (bool)data["buttonup"])
            {
				ActionStructuresControl("up");
            }
			if(data["buttonright"] != null && (bool)data["buttonright"])
            {
				ActionStructuresControl("right");
            }
			if(data["buttondown"] != null && (bool)data["buttondown"])
            {
				ActionStructuresControl("down");
            }
			if(data["buttonleft"] != null && (bool)data["buttonleft"])
            {
				ActionStructuresControl("left");
            }

            if (data["buttonnextround"] != null)
            {
                ActionButtonNextRound(player, (bool)data["buttonnextround"]);
            }            
            if (data["buttonstopgame"] != null)
            {
                ActionButtonStopGame(player, (bool)data["buttonstopgame"]);
            }
            // The flag's value is ignored; the comma-separated selection is read from the separate
            // "value" key.
            if (data["babSelectionChanged"] != null)
            {
                ActionSetBabs(data["value"].ToString());
            }
        }

        /// <summary>
        /// Reads distance, degree and cancelled, which default to 0, 0 and false when absent.
        /// Cancel is checked first and wins over touch; otherwise a touch aims and a release fires.
        /// </summary>
        private void ActionLauncher(PlayerCtrl player, JToken data)
        {
            float distance = 0;
            float degree = 0;
            bool cancel = false;

            if (data["distance"] != null)
            {
                distance = (float) data["distance"];
            }

            if (data["degree"] != null)
            {
                degree = (float) data["degree"];
            }

            if (data["cancelled"] != null)
            {
                cancel = (bool) data["cancelled"];
            }

            // Cancelling puts the player back into standby instead of firing.
            if (cancel)
            {
                player.Standby(true);
            }            
            else if ((bool)data["touch"])
            {
                // Distance is clamped to 0..POWER_MAX and scaled to 0..1: a distance of 85 gives
                // 0.5, 250 clamps to 170 and gives 1.0, and -10 gives 0.
                var clampedDistance = Mathf.Clamp(distance, 0, POWER_MAX);
                player.Aim(degree, clampedDistance/POWER_MAX);
            }
            else
            {
                // The Fired handler is attached right before firing and detaches itself in
                // OnPlayerFired, so it runs once per shot.
                player.Fired += OnPlayerFired;
                player.Fire();
            }
        }

        private void ActionTrigger(PlayerCtrl player, bool pressed)
        {
            if (pressed)
            {
                player.Trigger();
            }
        }

        /// <summary>
        /// After suicide the controller is told the option is no longer available, which hides the
        /// button until a later ToggleSuicide enables it.
        /// </summary>
        private void ActionSuicide(PlayerCtrl player, bool pressed)
        {
            if (pressed)
            {
                player.Suicide();
                ToggleSuicide(player, false);
            }
        }

        private void ActionExit(PlayerCtrl player, bool pressed)
        {
            if (pressed)
            {
                _gameCtrl.Exit();
            }
        }
        
        /// <summary>
        /// Adds a new Tester component to this object on every press and starts it with the
        /// pressing player, then sends that player their team if they have one.
        /// </summary>
        private void ActionSolo(PlayerCtrl player, bool pressed)
        {
            if (pressed)
            {
                var t = gameObject.AddComponent<Tester>();
                t.Play(player);
                SendTeamTo(player);
            }
        }
        
        /// <summary>
        /// Looks up the Creation view in the scene on each press instead of keeping a reference to
        /// it.
        /// </summary>
        private void ActionStructures(PlayerCtrl player, bool pressed)
        {
            if (pressed)
            {
                UnityEngine.Object.FindObjectOfType<TheNeighbourhood.GameView.Creation>().ShowStructuresSelection();
            }
        }
        private void ActionStructuresExit(PlayerCtrl player, bool pressed)
        {
            if (pressed)
            {
                UnityEngine.Object.FindObjectOfType<TheNeighbourhood.GameView.Creation>().HideStructuresSelection();
            }
        }

        /// <summary>
        /// Maps a direction string to the Creation view's structure navigation call; any other
        /// string does nothing.
        /// </summary>
        private void ActionStructuresControl(string direction)
        {
            var creationView = UnityEngine.Object.FindObjectOfType<TheNeighbourhood.GameView.Creation>();

            switch(direction)
            {
                case "up":
				    creationView.StructuresUp();
                    break;
                case "down":
				    creationView.StructuresDown();
                    break;
                case "right":
				    creationView.StructuresRight();
                    break;
                case "left":
				    creationView.StructuresLeft();
                    break;
                default:
                    break;
            }

        }

        /// <summary>
        /// Player ids hold the AirConsole device id as a string, so parsing it lets only the master
        /// controller start the game.
        /// </summary>
        private void ActionButtonStart(PlayerCtrl player, bool pressed)
        {
            if (pressed && int.Parse(player.Model.Id) == AirConsole.instance.GetMasterControllerDeviceId())
            {
                // Any exception from the lookup or from StartGame is swallowed, so the press
                // simply has no effect.
                try
                {
                    UnityEngine.Object.FindObjectOfType<TheNeighbourhood.GameView.Creation>().StartGame();
                }
                catch(Exception)
                {
                
                }
            }

        }
        /// <summary>
        /// Master only: sets the mode in the game and broadcasts it so every controller shows the
        /// same selection.
        /// </summary>
        private void ActionButtonSelectGameMode(PlayerCtrl player, GameMode gameMode, bool pressed)
        {
            if (pressed && int.Parse(player.Model.Id) == AirConsole.instance.GetMasterControllerDeviceId())
            {
                _gameCtrl.SetGameMode(gameMode);
                SendMode(gameMode);
            }

        }
        
        /// <summary>
        /// The toggle returns the new state, which is broadcast to every controller so all phones
        /// match the game.
        /// </summary>
        private void ActionButtonSetLatencyMode(PlayerCtrl player, bool pressed)
        {
            if (pressed && int.Parse(player.Model.Id) == AirConsole.instance.GetMasterControllerDeviceId())
            {
                SendLatencyMode(_gameCtrl.ToggleLatencyMode());
            }
        }
        
        private void ActionButtonSetMirrorMode(PlayerCtrl player, bool pressed)
        {
            if (pressed && int.Parse(player.Model.Id) == AirConsole.instance.GetMasterControllerDeviceId())
            {
                SendMirrorMode(_gameCtrl.ToggleMirrorMode());
            }
        }

        /// <summary>
        /// Any player may pick a team; team 1 and 2 buttons map to indices 0 and 1.
        /// </summary>
        private void ActionButtonJoinTeam(PlayerCtrl player, int team, bool pressed)
        {
            if (pressed)
            {
                JoinTeam(player, team);
            }
        }
        
        /// <summary>
        /// Master only: creates the game from the current players and teams.
        /// </summary>
        private void ActionButtonCreate(PlayerCtrl player, bool pressed)
        {
            if (pressed && int.Parse(player.Model.Id) == AirConsole.instance.GetMasterControllerDeviceId())
            {
                CreateGame();
            }
        }
        
        /// <summary>
        /// Master only: every controller switches to loading before the in-game view exits.
        /// </summary>
        private void ActionButtonStopGame(PlayerCtrl player, bool pressed)
        {
            if (pressed && int.Parse(player.Model.Id) == AirConsole.instance.GetMasterControllerDeviceId())
            {
                BroadcastView(VIEW_LOADING);
                UnityEngine.Object.FindObjectOfType<TheNeighbourhood.GameView.InGame>().Exit();
            }
        }

        /// <summary>
        /// Master only: controllers show loading while the in-game view moves to the next round.
        /// </summary>
        private void ActionButtonNextRound(PlayerCtrl player, bool pressed)
        {
            if (pressed && int.Parse(player.Model.Id) == AirConsole.instance.GetMasterControllerDeviceId())
            {
                BroadcastView(VIEW_LOADING);
                UnityEngine.Object.FindObjectOfType<TheNeighbourhood.GameView.InGame>().Next();
            }
        }

        /// <summary>
        /// Splits on commas without trimming, so "a,b" gives ["a", "b"] and "a, b" gives ["a", "
        /// b"].
        /// </summary>
        private void ActionSetBabs(string babName)
        {
            IList<string> babs = babName.Split(',').ToList();
            _gameCtrl.TestBabs(babs);
        }
        #endregion
        
        #region Send routines

        /// <summary>
        /// Sends the view to each connected player one at a time, not through a broadcast, so
        /// devices missing from _players get nothing.
        /// </summary>
        private void BroadcastView(string view)
        {
            foreach(var c in _players)
            {
                LoadView(c.Value, view);
            }
        }

        /// <summary>
        /// Sends {"type":"view","view":view} to one device; the view is either one of the constants
        /// below or a state name from ToString().
        /// </summary>
        private void LoadView(PlayerCtrl player, string view)
        {
            JObject msg = new JObject();
            msg.Add("type", "view");
            msg.Add("view", view);
            Message(int.Parse(player.Model.Id), msg);
        }

        /// <summary>
        /// Tells one controller whether the suicide action is available.
        /// </summary>
        private void ToggleSuicide(PlayerCtrl player, bool canSuicide)
        {
            JObject msg = new JObject();
            msg.Add("type", "suicide");
            msg.Add("can", canSuicide);
            Message(int.Parse(player.Model.Id), msg);
        }
            
        /// <summary>
        /// Sends the name and description of the weapon held by the player's character.
        /// </summary>
        private void ShowWeapon(PlayerCtrl player)
        {
            JObject msg = new JObject();
            msg.Add("type", "weapon");
            msg.Add("name", player.CharacterCtrl.Model.Weapon.Name);
            msg.Add("description", player.CharacterCtrl.Model.Weapon.Description);
            Message(int.Parse(player.Model.Id), msg);
        }

        /// <summary>
        /// Sends the player's first setup: nickname, premium flag, highest progression level among
        /// all players, and every configured team with its color as a hex string and its name.
        /// </summary>
        private void SendConfigTo(PlayerCtrl player)
        {
            // Uses the highest level among all players so every controller unlocks content to the
            // same level.
            int pMaxProgLvl = TheNeighbourhoodCtrl.Model.Players.Max(p => p.ProgressionLevel);

            TNBH.TeamConfiguration[] teamDatas = TNBH.Teams;
            JArray teamListJson = new JArray();
            foreach(var team in teamDatas)
            {
                JObject teamJson = new JObject();

                teamJson.Add("color", ColorUtils.HexString(team.color));
                teamJson.Add("team", team.teamName);

                teamListJson.Add(teamJson);
            }

            JObject msg = new JObject();
            msg.Add("type", "config");
            msg.Add("nickname", player.Model.Nickname);
            msg.Add("premium", AirConsole.instance.GetPremiumDeviceIds().Count > 0 );
            msg.Add("progression", pMaxProgLvl);
            msg.Add("teams", teamListJson);
            Message(int.Parse(player.Model.Id), msg);
        }
        
        /// <summary>
        /// Converts the mode to its controller string and broadcasts it.
        /// </summary>
        private void SendMode(GameMode mode)
        {
            // Bo3 has no case below, so it keeps this default; any other unlisted mode is also
            // sent as "bo3".
            string modestr = "bo3";

            switch(mode)
            {
                case GameMode.Bo5:
                    modestr = "bo5";
                    break;
                case GameMode.Infinite:
                    modestr = "infinite";
                    break;
            }

            JObject msg = new JObject();
            msg.Add("type", "mode");
            msg.Add("mode", modestr);
            Broadcast(msg);
        }

        private void SendLatencyMode(bool isActive)
        {
            JObject msg = new JObject();
            msg.Add("type", "latency");
            msg.Add("active", isActive);
            Broadcast(msg);
        }
        
        private void SendMirrorMode(bool isActive)
        {
            JObject msg = new JObject();
            msg.Add("type", "mirror");
            msg.Add("active", isActive);
            Broadcast(msg);
        }
        
        /// <summary>
        /// Does nothing when the player has no model or no team, so it can be called on any player.
        /// </summary>
        private void SendTeamTo(PlayerCtrl player)
        {
            if(player.Model == null || !player.Model.HasTeam)
            {
                return;
            }

            JObject msg = new JObject();
            msg.Add("type", "team");
            msg.Add("team_color", player.Model.Team.Name);
            Message(int.Parse(player.Model.Id), msg);
        }

        /// <summary>
        /// Sends each connected device a flag that is true only for the current master controller,
        /// so exactly that phone shows the master controls.
        /// </summary>
        private void SetMasterClient()
        {
            foreach(var p in _players)
            {
                JObject msg = new JObject();
                msg.Add("type", "master");
                msg.Add("master", p.Key == AirConsole.instance.GetMasterControllerDeviceId());
                Message(p.Key, msg);
            }
        }


        #endregion
        
        #region Game init routines

        /// <summary>
        /// Clears the disconnected table after creating the game, so players who left before
        /// creation rejoin as new players rather than with their old team.
        /// </summary>
        private void CreateGame()
        {
            // Create the room, link players to it, and team
            _neighbourhoodCtrl.CreateGame(false, true);

            _disconnectedPlayers.Clear();
        }

        /// <summary>
        /// Exceptions such as an out-of-range team index are logged as warnings and not raised, so
        /// the controller gets no team message.
        /// </summary>
        private void JoinTeam(PlayerCtrl player, int teamIndex)
        {
            try
            {
                player.JoinTeam(GameCtrl.Model.Teams[teamIndex]);
                SendTeamTo(player);
            }
            catch(Exception e)
            {
                UnityEngine.Debug.LogWarning(e.Message);
            }
        }
        #endregion
        
        #region Device events
            
        /// <summary>
        /// Handles a device joining: reuses a stored player for the same device id or creates a new
        /// one, registers it, sends config and the current view, updates master flags, and settles
        /// the team after a delay.
        /// </summary>
        private void OnConnect(int deviceId)
        {
            // Returns null unless this device id was stored when it disconnected.
            PlayerCtrl player = RetrieveRevenantPlayer(deviceId);
            
            // New player (never connected before)
            if(player == null)
            {
                string nickname = AirConsole.instance.GetNickname(deviceId);
                // The device id becomes the player's string id, which the master checks later
                // parse back; a missing nickname is stored as an empty string.
                player = _neighbourhoodCtrl.AddPlayer(deviceId.ToString(), nickname ?? string.Empty);
                player.Model.UID = AirConsole.instance.GetUID(deviceId);

                // Progression arrives later through OnPlayerProgressionLoaded, so the config sent
                // just below may show the level from before this player was known.
                RequestPlayerProgression(AirConsole.instance.GetUID(deviceId));
            }
            
            // Dictionary.Add throws if this device id is already present in _players.
            _players.Add(deviceId, player);
            
            SendConfigTo(player);
            // The neighbourhood state name is used directly as the controller view name.
            LoadView(player, TheNeighbourhoodCtrl.Model.State.ToString());

            SetMasterClient();

            // Delayed so the controller has time to load the config and view above. In game it
            // gets its team and every view is refreshed; during game creation any team is dropped
            // so the player picks again; otherwise an existing team is re-sent.
            TimerUtil.instance.CreateDelay(1, () =>
            {
                if(TheNeighbourhoodCtrl.Model.State == TheNeighbourhoodState.InGame)
                {
                    SendTeamTo(player);
                    RefreshEveryIngameView();
                }
                else if(TheNeighbourhoodCtrl.Model.State == TheNeighbourhoodState.GameCreation)
                {
                    player.LeaveTeam();
                }
                else if(player.Model.HasTeam)
                {
                    SendTeamTo(player);
                }
            });
        }

        /// <summary>
        /// Restores a disconnected player: rejoins their stored team if they had one, adds the
        /// model back to the neighbourhood and removes the stored entry so it is used once.
        /// </summary>
        private PlayerCtrl RetrieveRevenantPlayer(int deviceId)
        {
            PlayerCtrl player = null;
            
            Tuple<PlayerCtrl, Team> disconnectedPlayer;
            if(_disconnectedPlayers.TryGetValue(deviceId, out disconnectedPlayer))
            {
                // A player who had no team at disconnect is returned without joining a team.
                if(disconnectedPlayer.Second != null)
                {
                    disconnectedPlayer.First.JoinTeam(disconnectedPlayer.Second);
                    SendTeamTo(disconnectedPlayer.First);
                }
                
                TheNeighbourhoodCtrl.Model.AddPlayer(disconnectedPlayer.First.Model);
                _disconnectedPlayers.Remove(deviceId);
                player = disconnectedPlayer.First; 
            }

            return player;
        }

        /// <summary>
        /// Only devices known to the model are handled. The controller and team are stored for a
        /// later reconnect before the player is removed, then master flags are sent again since the
        /// master may have changed.
        /// </summary>
        private void OnDisconnect(int deviceId)
        {
            Player player;
            if(TheNeighbourhoodCtrl.Model.TryGetPlayer(out player, deviceId.ToString()))
            {
                // Add throws if this device id is already stored as disconnected.
                _disconnectedPlayers.Add(deviceId, new Tuple<PlayerCtrl, Team>(
                    TheNeighbourhoodCtrl.FindSingleControllerOf<Player, PlayerCtrl>(player),
                    player.Team));
                _players.Remove(deviceId);
                _neighbourhoodCtrl.RemovePlayer(deviceId.ToString());

                SetMasterClient();
            }
        }
        
        /// <summary>
        /// Messages from devices not in _players are ignored.
        /// </summary>
        private void OnMessage(int from, JToken data)
        {
            PlayerCtrl player;
            if(_players.TryGetValue(from, out player))
            {
                DoAction(player, data);
            }
        }

        #endregion
            
        #region Boring Airconsole extensions

        /// <summary>
        /// All single-device sends go through here, so the AirConsole call is made in one place.
        /// </summary>
        private void Message(int deviceId, object data)
        {
            AirConsole.instance.Message(deviceId, data);
        }

        private void Broadcast(object data)
        {
            AirConsole.instance.Broadcast(data);
        }

        #endregion
        #region GameView handling

        /// <summary>
        /// Safe to call before any current player exists.
        /// </summary>
        private void UnsubscribeFromCurrentPlayer()
        {
            if(_currentPlayer != null)
            {
                _currentPlayer.Model.PropertyChanged -= OnCurrentPlayerPropertyChanged;
            }
        }

        /// <summary>
        /// Replaces the tracked player without unsubscribing; callers run
        /// UnsubscribeFromCurrentPlayer first.
        /// </summary>
        private void SubscribeToPlayer(PlayerCtrl player)
        {
            _currentPlayer = player;
            _currentPlayer.Model.PropertyChanged += OnCurrentPlayerPropertyChanged;  
        }

        #endregion
        #region Event routines
        
        /// <summary>
        /// Removing before adding keeps one subscription even if ModelReady fires more than once.
        /// </summary>
        private void OnNeighbourhoodCtrlModelReady(object sender, ModelReadyEventArgs e)
        {
            TheNeighbourhoodCtrl.Model.PropertyChanged -= OnNeighbourhoodCtrlModelPropertyChanged;
            TheNeighbourhoodCtrl.Model.PropertyChanged += OnNeighbourhoodCtrlModelPropertyChanged;
        }

        /// <summary>
        /// Moves the CanSuicide watch to the new current player, then updates every controller for
        /// the new turn.
        /// </summary>
        private void OnCurrentPlayerChanged(object sender, CurrentPlayerChangedEventArgs e)
        {
            PlayerCtrl currentPlayer = e.PlayerCtrl;
            
            UnsubscribeFromCurrentPlayer();
            SubscribeToPlayer(currentPlayer);
            
            RefreshEveryIngameView();
        }

        /// <summary>
        /// Sends each phone the view for the current turn. With no round model it does nothing;
        /// after the round ends every phone gets the ended state view instead.
        /// </summary>
        private void RefreshEveryIngameView()
        {
            if(RoundCtrl.Model == null)
            {
                return;
            }
            if(RoundCtrl.Model.State == RoundState.Ended)
            {
                BroadcastView(RoundCtrl.Model.State.ToString());
                return;
            }

            // Each player is wrapped in its own try, so an error for one player, such as a null
            // _currentPlayer, skips that player and the loop continues.
            foreach(KeyValuePair<int, PlayerCtrl> p in _players)
            {
                try
                {
                    // The current player gets the turn view, the suicide state and the weapon;
                    // teammates get the mate view; players on another team get the enemy view.
                    var currentTeam = _currentPlayer.Model.Team;
                    
                    if(p.Value.Model.Team == currentTeam)
                    {
                        if(p.Value.Model == _currentPlayer.Model)
                        {
                            LoadView(p.Value, VIEW_PLAYER_TURN);
                            ToggleSuicide(p.Value, p.Value.Model.CanSuicide);
                            ShowWeapon(p.Value);
                        }
                        else
                        {
                            LoadView(p.Value, VIEW_MATE_TURN);
                        }
                    }
                    else
                    {
                        // Players with no team get no view here.
                        if(p.Value.Model.Team != null)
                        {
                            LoadView(p.Value, VIEW_ENEMY_TURN);
                        }
                    }
                }
                catch(Exception)
                {
                }
            }
        }
        
        /// <summary>
        /// Sets every player's level to the round's level plus one and stores it in AirConsole
        /// persistent data under "progression" for that player's UID; round level 2 stores
        /// {"level":3}.
        /// </summary>
        private void RefreshPlayersProgression()
        {
            var players = TheNeighbourhoodCtrl.Model.Players;

            foreach(var p in players)
            {
                JObject msg = new JObject();
                
                p.ProgressionLevel = RoundCtrl.Model.ProgressionLevel + 1;
                msg.Add("level", p.ProgressionLevel);
                AirConsole.instance.StorePersistentData("progression", msg, p.UID);
            }
        }

        /// <summary>
        /// Requests stored data for one UID; the answer comes back through onPersistentDataLoaded.
        /// </summary>
        private void RequestPlayerProgression(string uid)
        {
            var uids = new List<string>() { uid };
            AirConsole.instance.RequestPersistentData(uids);        
        }

        /// <summary>
        /// Applies a loaded level to the player with the matching UID, then broadcasts the highest
        /// level among all players, whether or not the parse worked.
        /// </summary>
        private void OnPlayerProgressionLoaded(JToken data)
        {
            JObject json = (JObject)data;
            // Only the first property is read, so a reply for several UIDs updates only the first.
            JProperty prop = json.Properties().First();
            string UID = prop.Name;

            try
            {
                // Expects {uid:{"progression":{"level":...}}}; the level is read as a string and
                // parsed, and a missing or non-numeric value is swallowed by the catch.
                int progLvl = int.Parse(((JObject)json[UID]["progression"])["level"].Value<string>());
                var p = TheNeighbourhoodCtrl.Model.Players.FirstOrDefault(pl => pl.UID == UID);
                if(p != null)
                {
                    p.ProgressionLevel = progLvl;
                }
            }
            catch(Exception)
            {
            }

            // A broadcast goes to every controller, so all of them show the same highest level.
            int pMaxProgLvl = TheNeighbourhoodCtrl.Model.Players.Max(p => p.ProgressionLevel);
            JObject msg = new JObject();
            msg.Add("type", "progression");
            msg.Add("level", pMaxProgLvl);
            Broadcast(msg);
        }

        /// <summary>
        /// The device id is ignored; every controller is told that premium is now active.
        /// </summary>
        private void OnPremiumDetected(int device_id)
        {
            JObject msg = new JObject();
            msg.Add("type", "premium");
            msg.Add("value", true);
            Broadcast(msg);
        }

        /// <summary>
        /// Only CanSuicide changes are forwarded, so the current player's button follows the model.
        /// </summary>
        private void OnCurrentPlayerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName == AbstractModel.GetPropertyName(() => _currentPlayer.Model.CanSuicide))
            {
                ToggleSuicide(_currentPlayer, _currentPlayer.Model.CanSuicide);
            }
        }

        /// <summary>
        /// Reacts only to State changes: outside a game each phone shows the state name as a view,
        /// and entering the game shows loading until the turn views are sent.
        /// </summary>
        private void OnNeighbourhoodCtrlModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName == AbstractModel.GetPropertyName(() => TheNeighbourhoodCtrl.Model.State))
            {
                if(TheNeighbourhoodCtrl.Model.State != TheNeighbourhoodState.InGame)
                {
                    BroadcastView(TheNeighbourhoodCtrl.Model.State.ToString());
                }
                else
                {
                    BroadcastView(VIEW_LOADING);
                }
            }
        }

        /// <summary>
        /// On round end, progression is stored before the ended view is broadcast; on round start
        /// an ad is requested.
        /// </summary>
        private void OnRoundPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName == AbstractModel.GetPropertyName(() => RoundCtrl.Model.State))
            {
                if(RoundCtrl.Model.State == RoundState.Ended)
                {
                    RefreshPlayersProgression();
                    BroadcastView(RoundCtrl.Model.State.ToString());
                }
                else if(RoundCtrl.Model.State == RoundState.Started)
                {
                    AirConsole.instance.ShowAd();
                }
            }

        }
        
        /// <summary>
        /// Called once per shot: weapons that need a later action switch the shooter to the trigger
        /// view, all others to the enemy turn view.
        /// </summary>
        private void OnPlayerFired(object sender, PlayerFiredEventArgs e)
        {
            PlayerCtrl player = (PlayerCtrl)sender;
            // Detaches first so later Fired events from this player are not handled twice.
            player.Fired -= OnPlayerFired;

            if(e.BulletCtrl.NeedsAnActionAfterFire)
            {
                LoadView(player, "trigger");
            }
            else
            {
                LoadView(player, VIEW_ENEMY_TURN);
            }
        }

        #endregion
        #region Callbacks

        /// <summary>
        /// Freezes game time while the ad plays.
        /// </summary>
        private void OnAdShow()
        {
            Time.timeScale = 0;
        }

        /// <summary>
        /// Restores normal time whether or not the ad was actually shown.
        /// </summary>
        private void OnAdComplete(bool addWasShown)
        {
            Time.timeScale = 1;
        }

        #endregion
        #region Vars

        [SerializeField]
        private AudioMixer _mixer;
        
        private TheNeighbourhoodCtrl _neighbourhoodCtrl;
        private GameCtrl _gameCtrl;
        
        // These strings must match the defines on the AirConsole TheNeighbourhood controller js module
        private const string VIEW_MATE_TURN = "mateturn";
        private const string VIEW_PLAYER_TURN = "yourturn";
        private const string VIEW_ENEMY_TURN = "enemyturn";
        private const string VIEW_LOADING = "loading";

        /// <summary>
        /// Connected players by AirConsole device id; the broadcast and master routines iterate
        /// this table.
        /// </summary>
        private IDictionary<int, PlayerCtrl> _players;
        /// <summary>
        /// Disconnected players by device id with the team they held, kept until they reconnect or
        /// a new game is created.
        /// </summary>
        private IDictionary<int, Tuple<PlayerCtrl, Team>> _disconnectedPlayers;
        /// <summary>
        /// Player whose turn it is, set by CurrentPlayerChanged; null before the first turn.
        /// </summary>
        private PlayerCtrl _currentPlayer;

        /// <summary>
        /// Launcher distance at which aim power reaches 1.
        /// </summary>
        private const float POWER_MAX = 170f;

        #endregion
    }
}
