using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using System.Linq;
using Debug = UnityEngine.Debug;
using SOLLETRO;
using SOLLETRO.Model;
using System.ComponentModel;
using System;
using System.Collections;
using System.Runtime.Versioning;

namespace TheNeighbourhood.GameLogic {
    /// <summary>
    /// Kept across scene loads as a single instance; owns the static model, builds the helper
    /// controllers and relays model events through static events.
    /// </summary>
    public class TheNeighbourhoodCtrl : GameBehaviour {

        #region Events

        /// <summary>
        /// This event is fired when the Neighbourhood model property state changed
        /// </summary>
        public static event PropertyChangedEventHandler TheNeighbourhoodPropertyChanged;

        /// <summary>
        /// This event is fired when the Neighbourhood model is ready
        /// </summary>
        public static event EventHandler<ModelReadyEventArgs> ModelReady;

        /// <summary>
        /// This event is fired when an error has occured
        /// </summary>
        public static event EventHandler<ErrorOccuredEventArgs> ErrorOccured;

        #endregion

        /// <summary>
        /// Static so the model and its subscription outlive scene loads and instance changes.
        /// </summary>
        private static TheNeighbourhood.GameModel.TheNeighbourhood _model;
        /// <summary>
        /// The Neighbourhood model
        /// </summary>
        public static TheNeighbourhood.GameModel.TheNeighbourhood Model {
            get {
                return _model;
            }
        }

        private static TheNeighbourhoodCtrl _instance;
        private EventsLogger _eventsListener;

        [SerializeField]
        private SoundManager _soundManagerPrefab;

        #region MonoBehaviour methods
          
        /// <summary>
        /// Called on awake
        /// </summary>
        public void Awake() {
            // _instance is set in VAwake, not here. The first copy builds its helper components
            // and persists; any other copy removes itself.
            if (_instance == null) {
                PrepareObjects();
                DontDestroyOnLoad(gameObject);
            } else if (_instance != this) {
                VDestroyBehaviour();
            }
        }

        /// <summary>
        /// Called on awake
        /// </summary>
        public override void VAwake() {
            base.VAwake();

            // Only the first caller claims the slot; later copies leave it unchanged.
            if (_instance == null) {
                _instance = this;
            } 
        }

        /// <summary>
        /// Called at the behaviour initialization
        /// </summary>
        public override void VStart() {
            base.VStart();

            // Secondary copies skip model setup and the ready event.
            if (_instance != this) {
                return;
            }

            // If that's the first time we play, we get the default model
            if (_model == null) {
                // Created once per process, so the handler below is attached only once.
                _model = GetModel();

                // Attach an event listener to the model in order to update the
                // controllers
                _model.PropertyChanged += OnModelPropertyChanged;

            }

            // Raised even when an existing model is reused, so listeners always get it.
            ModelReadyEventArgs args = new ModelReadyEventArgs(_model);
            OnModelReady(args);
        }
            
        private void OnDestroy() {
            // Only the instance that ran PrepareObjects has a logger to shut.
            if (_eventsListener != null) {
                _eventsListener.Shut();
                _eventsListener = null;
            }
        }

        #endregion
        #region Commands

        /// <summary>
        /// Creates a new game, keeping track of players' data. Fires a GameReady event
        /// </summary>
        public void CreateGame(bool isSolo, bool changeState = true) {
            _model.CreateGame(isSolo, changeState);
        }

        /// <summary>
        /// Adds a new player
        /// </summary>
        /// <param name="id">The Player ID</param>
        /// <param name="nickname">The Player nickname</param>
        public PlayerCtrl AddPlayer(string id, string nickname = "Player") {
            // Create a new player
            TheNeighbourhood.GameModel.Player player = new TheNeighbourhood.GameModel.Player(id);
            player.Nickname = nickname;

            // Create a new instance of a PlayerCtrl
            PlayerCtrl ctrl = null;
            GameObject obj = new GameObject();
            obj.transform.parent = transform;
            // For id "7" and nickname "Player" the object is named "[7] Player".
            obj.name = string.Format("[{0}] {1}", player.Id, player.Nickname);
            ctrl = obj.AddComponent<PlayerCtrl>();
            ctrl.Model = player;

            // If adding fails, destroy object
            if (!_model.AddPlayer(player)) {
                Destroy(obj);

                // Return player with same id, if there is one
                TheNeighbourhood.GameModel.Player existing;
                if (_model.TryGetPlayer(out existing, id)) {
                    ctrl = FindSingleControllerOf<TheNeighbourhood.GameModel.Player, PlayerCtrl>(existing);
                }
            }

            return ctrl;
        }

        /// <summary>
        /// Removes the player
        /// </summary>
        /// <param name="id">The Player ID</param>
        public bool RemovePlayer(string id) {
            TheNeighbourhood.GameModel.Player player;
            bool removed = false;
            if (_model.TryGetPlayer(out player, id)) {
                removed = _model.RemovePlayer(player);
            }

            return removed;
        }

        /// <summary>
        /// Finds the single controller corresponding to the model
        /// </summary>
        /// <returns>The Model controller</returns>
        /// <param name="model">The Controller's related model</param>
        /// <typeparam name="X">The model's type</typeparam>
        /// <typeparam name="T">The controller's type</typeparam>
        public static T FindSingleControllerOf<X, T>(X model)
            where X : AbstractModel
            where T : IModelCtrl {
            // Scans every active loaded object of T; the first whose model is this reference wins,
            // default(T) if none.
            T[] ctrls = FindObjectsOfType(typeof(T)) as T[];
            T ctrl = default(T);
            foreach (T c in ctrls) {
                if (c.GetModel() == model) {
                    ctrl = c;
                    break;
                }
            }

            return ctrl;
        }

        /// <summary>
        /// Gets the model list from the controller list.
        /// </summary>
        /// <returns>The list Of.</returns>
        /// <param name="list">List.</param>
        /// <typeparam name="T">The model type</typeparam>
        /// <typeparam name="X">The controller type</typeparam>
        public static IList<T> GetModelListOf<T, X>(IList<X> list)
            where T : AbstractModel
            where X : IModelCtrl {
            IList<T> newList = new List<T>();
            foreach (X x in list) {
                // Controllers without a T model are skipped, so the result may be shorter; order
                // is kept.
                T m = x.GetModel() as T;
                if (m != null) {
                    newList.Add(m);
                }
            }

            return newList;
        }

        /// <summary>
        /// Broadcasts an exception and fires an error event
        /// </summary>
        /// <param name="exception">Exception to broadcast.</param>
        public static void BroadcastError(Exception exception) {
            // Must only be called after an instance registered in VAwake, since _instance is used
            // directly.
            SOLLETROLogger.Error(string.Format("Error occured: {0}", exception.Message), null);
            ErrorOccuredEventArgs args = new ErrorOccuredEventArgs(exception);
            _instance.OnErrorOccured(args);
        }
        #endregion
        #region Private methods

        /// <summary>
        /// Run once by the first instance; GameCtrl is added first because AirConsoleCtrl and
        /// GameLogicCommands receive it.
        /// </summary>
        private void PrepareObjects() {
            _eventsListener = new EventsLogger();
            _eventsListener.Listen();

            GameCtrl gameCtrl = gameObject.AddComponent<GameCtrl>();
            gameCtrl.Initialize();   

            RoundCtrl roundCtrl = gameObject.AddComponent<RoundCtrl>();
            roundCtrl.Initialize();   

            AirConsoleCtrl airConsoleCtrl = gameObject.AddComponent<AirConsoleCtrl>();
            airConsoleCtrl.Initialize(this, gameCtrl);

            SoundManager snd = Instantiate(_soundManagerPrefab);
            // As a child of this object it persists across scene loads too.
            snd.transform.parent = transform;
            snd.Initialize();

            GameLogicCommands gameLogicCommands = gameObject.AddComponent<GameLogicCommands>();
            gameLogicCommands.Initialize(this, gameCtrl);   

            GameLogicEvents gameLogicEvents = gameObject.AddComponent<GameLogicEvents>();
            gameLogicEvents.Initialize();

        }

        private TheNeighbourhood.GameModel.TheNeighbourhood GetModel() {
            return new TheNeighbourhood.GameModel.TheNeighbourhood(ColorUtils.UnityToModelColors(TNBH.PlayerColors));
        }

        private void HandleModelState() {
            // Only these two states load a scene; other states change nothing here.
            switch (_model.State) {
                case TheNeighbourhood.GameModel.TheNeighbourhoodState.Menu:
                    SceneManager.LoadScene("Menu");
                    break;
                case TheNeighbourhood.GameModel.TheNeighbourhoodState.GameCreation:
                    SceneManager.LoadScene("Creation");
                    break;
            }
        }

        #endregion
        #region Broadcast methods

        private void OnModelReady(ModelReadyEventArgs args) {
            EventHandler<ModelReadyEventArgs> evt = ModelReady;
            if (evt != null) {
                evt(this, args);
            }
        }

        private void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e) {
            // The scene load is started before listeners hear of the change.
            if (e.PropertyName == AbstractModel.GetPropertyName<
                    TheNeighbourhood.GameModel.TheNeighbourhoodState>(() => _model.State)) {
                HandleModelState();
            }

            PropertyChangedEventHandler evt = TheNeighbourhoodPropertyChanged;
            if (evt != null) {
                // The model stays the sender, unlike the other relays, which pass this controller.
                evt(sender, e);
            }

        }

        private void OnErrorOccured(ErrorOccuredEventArgs args) {
            EventHandler<ErrorOccuredEventArgs> evt = ErrorOccured;
            if (evt != null) {
                evt(this, args);
            }
        }

        #endregion
    }

}
