/*
 * Plays music and sound effects in response to game, round, player and AirConsole events.
 * Initialize subscribes to the static controller events and, when AirConsole is enabled, to its
 * lifecycle events, then mutes the master mixer. Handlers for the model, players, teams and the
 * current player are attached as those objects are reported. Background music runs in the first
 * music slot, while the second slot sometimes plays a firing track that pauses the first until a
 * timer resumes it. The static CreateSound methods go through the instance stored in VAwake.
 */
using UnityEngine;
using UnityEngine.Audio;

using NDream.AirConsole;
using SOLLETRO.Utils;

namespace TheNeighbourhood.GameLogic
{
    public class SoundManager : SOLLETRO.GameBehaviour
    {
        /// <summary>
        /// Assigned in VAwake; the static CreateSound methods dereference it, so they need VAwake
        /// to have run first.
        /// </summary>
        private static SoundManager _instance;

        [SerializeField] private AudioClip _menuMusic;
        [SerializeField] private AudioClip _victoryMusic;
        [SerializeField] private AudioClip _aimingMusic;
        [SerializeField] private AudioClip[] _firingMusics;
        [SerializeField] private AudioSource _click;
        [SerializeField] private AudioSource _claps;
        [SerializeField] private AudioSource _playerChanged;
        [SerializeField] private AudioSource _musicSlot1;
        [SerializeField] private AudioSource _musicSlot2;
        [SerializeField] private AudioSource _powerup;
        [SerializeField] private AudioMixer _masterMixer;
        [SerializeField] private SoundConfiguration _playerJoinedATeam;
        [SerializeField] private SoundConfiguration _playerLoginAndLogout;

        /// <summary>
        /// The player whose Fired event is subscribed; it is swapped on each current-player change.
        /// </summary>
        private PlayerCtrl _currentPlayerCtrl;
        /// <summary>
        /// Non-null while a firing track plays. It blocks another firing track from starting and is
        /// cleared by the timer callback.
        /// </summary>
        private Delay _delay;

        private TheNeighbourhood.GameModel.TheNeighbourhood _model;

        public override void VAwake()
        {
            base.VAwake();
            _instance = this;
        }

        public static void CreateSound(AudioClip clip, AudioMixerGroup mixerGroup)
        {
            _instance._CreateSound(clip, mixerGroup);
        }

        public static void CreateSound(SoundConfiguration config)
        {
            // Uses the configuration's volume and priority, where the other overload keeps the
            // defaults of 1 and 128.
            _instance._CreateSound(config.clip, config.mixerGroup,  config.volume, config.priority);
        }

        #region Public Methods

        /// <summary>
        /// Mute is the starting state. In this class only OnAirConsoleReady and OnAdComplete
        /// unmute, and both are subscribed only when AirConsole is enabled.
        /// </summary>
        public void Initialize()
        {
            TheNeighbourhoodCtrl.ModelReady += OnNeighbourhoodCtrlModelReady;
            GameCtrl.GamePropertyChanged += OnGamePropertyChanged;
            RoundCtrl.RoundPropertyChanged += OnRoundPropertyChanged;
            RoundCtrl.CurrentPlayerChanged += OnCurrentPlayerChanged;

            if (AirConsole.instance.enabled)
            {
                AirConsole.instance.onGameEnd += OnGameEnd;
                AirConsole.instance.onAdShow += OnAdShow;
                AirConsole.instance.onAdComplete += OnAdComplete;
                AirConsole.instance.onReady += OnAirConsoleReady;
            }

            MuteAllSounds();
        }

        #endregion

        #region Private Methods

        private void _CreateSound(AudioClip clip, AudioMixerGroup mixerGroup, float volume = 1f, int priority = 128)
        {
            if (clip != null)
            {
                // Each sound gets its own object, so overlapping sounds do not cut each other off;
                // the object is destroyed once the clip's length has passed.
                GameObject go = new GameObject();

                AudioSource source = go.AddComponent<AudioSource>();
                source.outputAudioMixerGroup = mixerGroup;
                source.clip = clip;
                source.volume = volume;
                source.priority = priority;
                source.Play();

                Destroy(go, clip.length);
            }
        }

        /// <summary>
        /// The static events would otherwise keep calling handlers on this destroyed object.
        /// </summary>
        private void OnDestroy()
        {
            TheNeighbourhoodCtrl.ModelReady -= OnNeighbourhoodCtrlModelReady;
            GameCtrl.GamePropertyChanged -= OnGamePropertyChanged;
            RoundCtrl.CurrentPlayerChanged -= OnCurrentPlayerChanged;
            RoundCtrl.RoundPropertyChanged -= OnRoundPropertyChanged;

            if (_currentPlayerCtrl != null)
            {
                _currentPlayerCtrl.Fired -= OnCurrentPlayerFired;
            }

            if (_model != null)
            {
                _model.PropertyChanged -= OnModelPropertyChanged;
                _model.PlayerJoin -= OnPlayerJoin;
                _model.PlayerLeft -= OnPlayerLeft;
            }

            // Handlers are removed whether or not AirConsole was enabled at Initialize, since
            // removing a handler that was never added has no effect.
            if (AirConsole.instance != null)
            {
                AirConsole.instance.onGameEnd -= OnGameEnd;
                AirConsole.instance.onAdShow -= OnAdShow;
                AirConsole.instance.onAdComplete -= OnAdComplete;
                AirConsole.instance.onReady -= OnAirConsoleReady;
            }
        }

        private void OnCurrentPlayerChanged(object sender, CurrentPlayerChangedEventArgs e)
        {
            // The previous player's handler is removed first, so only the current player's shots
            // are heard.
            if (_currentPlayerCtrl != null)
            {
                _currentPlayerCtrl.Fired -= OnCurrentPlayerFired;
            }
            _currentPlayerCtrl = e.PlayerCtrl;
            _currentPlayerCtrl.Fired += OnCurrentPlayerFired;

            _playerChanged.Play();
        }

        private void OnCurrentPlayerFired(object sender, PlayerFiredEventArgs e)
        {
            // Unsubscribing here means only the first shot after each current-player change can
            // start a firing track.
            _currentPlayerCtrl.Fired -= OnCurrentPlayerFired;

            // About one shot in ten, a random value above 0.9, starts a firing track, and none
            // starts while one is already playing.
            bool playFiringMusic = Random.Range(0f, 1f) > 0.9f && _delay == null;

            if (playFiringMusic)
            {
                PlayFiringMusic(GetAFiringMusic());
            }
        }

        private void PlayMusic(AudioClip music)
        {
            // The victory track plays at full volume and every other track at 0.6.
            if (music == _victoryMusic)
            {
                _musicSlot1.volume = 1f;
            }
            else
            {
                _musicSlot1.volume = 0.6f;
            }

            // Asking for the clip that is already loaded leaves it as it is rather than restarting
            // it.
            if (_musicSlot1.clip != music)
            {
                _musicSlot1.clip = music;
                _musicSlot1.Play();
            }
        }

        private void PlayFiringMusic(AudioClip music)
        {
            if (_delay == null)
            {
                _musicSlot1.Pause();
                _musicSlot2.clip = music;
                _musicSlot2.Play();
                // When the firing track's length has passed, the timer clears _delay and plays
                // slot 1 again.
                _delay = TimerUtil.instance.CreateDelay(music.length, () =>
                                                        {
                                                            _delay = null;
                                                            _musicSlot1.Play();
                                                        });
            }
        }

        private AudioClip GetAFiringMusic()
        {
            // The int overload of Random.Range excludes the maximum, so indices 0 to Length - 1
            // can be picked.
            return _firingMusics[Random.Range(0, _firingMusics.Length)];
        }

        private void OnNeighbourhoodCtrlModelReady(object sender, ModelReadyEventArgs e)
        {
            _model = e.Model;
            // Removing before adding keeps one subscription per handler if the same model is
            // reported ready more than once.
            _model.PropertyChanged -= OnModelPropertyChanged;
            _model.PlayerJoin -= OnPlayerJoin;
            _model.PlayerLeft -= OnPlayerLeft;
            _model.PropertyChanged += OnModelPropertyChanged;
            _model.PlayerJoin += OnPlayerJoin;
            _model.PlayerLeft += OnPlayerLeft;
        }

        private void OnPlayerJoin(object sender, TheNeighbourhood.GameModel.PlayerJoinEventArgs e)
        {
            e.Player.PropertyChanged += OnPlayerPropertyChanged;

            // Join and leave sounds play only while no match is running.
            if (TheNeighbourhoodCtrl.Model.State != TheNeighbourhood.GameModel.TheNeighbourhoodState.InGame)
            {
                CreateSound(_playerLoginAndLogout);
            }
        }

        private void OnPlayerLeft(object sender, TheNeighbourhood.GameModel.PlayerLeftEventArgs e)
        {
            e.Player.PropertyChanged -= OnPlayerPropertyChanged;
            
            if (TheNeighbourhoodCtrl.Model.State != TheNeighbourhood.GameModel.TheNeighbourhoodState.InGame)
            {
                CreateSound(_playerLoginAndLogout);
            }
        }

        private void OnGamePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            TheNeighbourhood.GameModel.Game game = (TheNeighbourhood.GameModel.Game) sender;
            // Powerup handlers are attached whenever the current round changes. Removing before
            // adding stops a team from collecting duplicate handlers across rounds.
            if (e.PropertyName == SOLLETRO.Model.AbstractModel.GetPropertyName(() => game.CurrentRound))
            {
                foreach (TheNeighbourhood.GameModel.Team team in game.Teams)
                {
                    team.HadAPowerup -= OnTeamHadAPowerup;
                    team.HadAPowerup += OnTeamHadAPowerup;
                }
            }
        }

        private void OnPlayerPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            TheNeighbourhood.GameModel.Player player = (TheNeighbourhood.GameModel.Player) sender;
            // The team-join sound plays only while the game is being created.
            if (e.PropertyName == SOLLETRO.Model.AbstractModel.GetPropertyName(() => player.Team) && TheNeighbourhoodCtrl.Model.State == TheNeighbourhood.GameModel.TheNeighbourhoodState.GameCreation)
            {
                CreateSound(_playerJoinedATeam);
            }
        }

        private void OnTeamPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (_model.State != TheNeighbourhood.GameModel.TheNeighbourhoodState.GameCreation)
            {
                return;
            }
        }

        private void OnTeamHadAPowerup(object sender, System.EventArgs e)
        {
            _powerup.Play();
        }
        
        private void OnModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only State changes matter here. Going to the menu also stops any firing track, and
            // game creation and entering a match both play a click.
            if (e.PropertyName == SOLLETRO.Model.AbstractModel.GetPropertyName(() => _model.State))
            {
                switch (_model.State)
                {
                    case TheNeighbourhood.GameModel.TheNeighbourhoodState.Menu:
                        PlayMusic(_menuMusic);
                        _musicSlot2.Stop();
                        break;
                    case TheNeighbourhood.GameModel.TheNeighbourhoodState.GameCreation:
                        _click.Play();
                        PlayMusic(_menuMusic);
                        break;
                    case TheNeighbourhood.GameModel.TheNeighbourhoodState.InGame:
                        _click.Play();
                        break;
                }
            }
        }

        private void OnRoundPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            TheNeighbourhood.GameModel.Round r = (TheNeighbourhood.GameModel.Round) sender;
            if (e.PropertyName == SOLLETRO.Model.AbstractModel.GetPropertyName(() => r.State))
            {
                // A started round switches to the aiming track. An ended round plays the victory
                // track with applause and stops any firing track.
                switch (r.State)
                {
                    case TheNeighbourhood.GameModel.RoundState.Started:
                        PlayMusic(_aimingMusic);
                        break;
                    case TheNeighbourhood.GameModel.RoundState.Ended:
                        PlayMusic(_victoryMusic);
                        _claps.Play();
                        _musicSlot2.Stop();
                        break;
                }
            }            
        }

        private void MuteAllSounds()
        {
            // -80 dB is the bottom of a mixer's volume range, which silences all output;
            // UnMuteAllSounds sets the same exposed parameter back to 0 dB.
            _masterMixer.SetFloat("masterVolume", -80f);
        }

        private void UnMuteAllSounds()
        {
            _masterMixer.SetFloat("masterVolume", 0f);
        }

        private void OnAdShow()
        {
            MuteAllSounds();
        }

        private void OnGameEnd()
        {
            MuteAllSounds();
        }

        /// <summary>
        /// The flag is ignored, so sound returns after every ad completion.
        /// </summary>
        private void OnAdComplete(bool addWasShown)
        {
            UnMuteAllSounds();
        }

        private void OnAirConsoleReady(string code)
        {
            // Ready is where sound is first unmuted and the menu music starts.
            UnMuteAllSounds();
            PlayMusic(_menuMusic);
        }

        #endregion
    }
}
