/*
 * Holds the current Game model in a static field, so every instance and caller shares Model, and
 * re-raises its PropertyChanged as the static GamePropertyChanged. Initialize must be called to
 * hook the top-level and round events. When the top-level model's CurrentGame changes, the field
 * is swapped and resubscribed, and the game exits once the player list is empty. Go builds a
 * TeamCtrl for each team, starts the game and, if the model accepts, loads the Main scene
 * asynchronously before starting the next round; Next does the same for later rounds.
 */
namespace TheNeighbourhood.GameLogic
{
    using TheNeighbourhood.GameModel;
    using System.Collections;
    using System.ComponentModel;
    using System;
    using SOLLETRO;
    using SOLLETRO.Model;
    using SOLLETRO.Utils;
    using UnityEngine.SceneManagement;
    using System.Collections.Generic;
    using UnityEngine;
    using AsyncOperation = UnityEngine.AsyncOperation;

    public class GameCtrl : GameBehaviour
    {
        public static event PropertyChangedEventHandler GamePropertyChanged;
        private static Game _model;

        public static Game Model
        {
            get
            {
                return _model;
            }
        }

        private void OnDestroy()
        {
            TheNeighbourhoodCtrl.TheNeighbourhoodPropertyChanged -= this.OnTheNeighbourhoodPropertyChanged;
            RoundCtrl.RoundPropertyChanged -= this.OnRoundPropertyChanged;
            this.UnsubscribeFromModel();
        }

        public void Initialize()
        {
            TheNeighbourhoodCtrl.TheNeighbourhoodPropertyChanged += this.OnTheNeighbourhoodPropertyChanged;
            RoundCtrl.RoundPropertyChanged += this.OnRoundPropertyChanged;
        }

        /// <summary>
        /// These setters read the static model, which is set only after a CurrentGame change has
        /// been received.
        /// </summary>
        public void SetGameMode(GameMode mode)
        {
            GameCtrl._model.GameMode = mode;
        }

        public bool ToggleLatencyMode()
        {
            GameCtrl._model.LatencyMode = !GameCtrl._model.LatencyMode;
            return GameCtrl._model.LatencyMode;
        }

        public bool ToggleMirrorMode()
        {
            GameCtrl._model.MirrorMode = !GameCtrl._model.MirrorMode;
            return GameCtrl._model.MirrorMode;
        }

        public void TestBabs(IList<string> babsNames)
        {
            _model.AvailableBabs = babsNames;
        }

        public void Go()
        {
            // Team controllers are rebuilt before Start is tried, so they exist even when Start
            // throws.
            this.CreateTeamsControllers();
            try
            {
                if (GameCtrl._model.Start())
                {
                    this.StartCoroutine(LoadGameAndStart(() => GameCtrl._model.StartNextRound()));
                }
            } catch (NotEnoughPlayersException e)
            {
                TheNeighbourhoodCtrl.BroadcastError(e);
            }
        }

        public void Exit()
        {
            if (_model != null)
            {
                _model.Exit();
            }
        }

        public void Next()
        {
            if (GameCtrl._model.Next())
            {
                this.StartCoroutine(LoadGameAndStart(() => {
                    // The callback runs after the scene has loaded, long after Next has returned,
                    // so its exception has to be caught inside the callback itself.
                    try {
                        GameCtrl._model.StartNextRound();
                    } catch (WrongStateException e) {
                        TheNeighbourhoodCtrl.BroadcastError(e);
                    }
                }));
            }
        }

        private IEnumerator LoadGameAndStart(Action Callback)
        {
            AsyncOperation async = SceneManager.LoadSceneAsync("Main");

            while (!async.isDone) {
                // Yields one frame at a time until the asynchronous scene load is done.
                yield return 0;
            }

            if (Callback != null) {
                Callback();
            }

            yield return null;
        }

        private void CreateTeamsControllers()
        {
            // Removes team controllers from any earlier game so each team has exactly one.
            var toBeDestroyed = FindObjectsOfType<TeamCtrl>();
            foreach (var team in toBeDestroyed) {
                team.VDestroyBehaviour();
            }

            foreach (var team in GameCtrl._model.Teams) {
                var go = new GameObject();
                go.name = team.Name;
                // Each controller lives on its own GameObject, named after its team and parented
                // under this object.
                go.transform.parent = this.transform;
                var ctrl = go.AddComponent<TeamCtrl>();
                ctrl.Setup(team);
            }
        }

        private void HandleCurrentGameChange()
        {
            // Detaches from the previous game before replacing it, so its property changes stop
            // being forwarded.
            this.UnsubscribeFromModel();
            GameCtrl._model = TheNeighbourhoodCtrl.Model.CurrentGame;
            GameCtrl._model.PropertyChanged += this.OnGamePropertyChanged;
        }

        private void UnsubscribeFromModel()
        {
            if (GameCtrl._model != null) {
                GameCtrl._model.PropertyChanged -= this.OnGamePropertyChanged;
            }
        }

        private void OnGamePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (GameCtrl.GamePropertyChanged != null) {
                GameCtrl.GamePropertyChanged(sender, e);
            }
        }

        private void OnTheNeighbourhoodPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The cast assumes the sender is the top-level model that raised the event.
            var model = (global::TheNeighbourhood.GameModel.TheNeighbourhood)sender;

            if (e.PropertyName == AbstractModel.GetPropertyName(() => model.CurrentGame)) {
                this.HandleCurrentGameChange();
            }
            else if (e.PropertyName == AbstractModel.GetPropertyName(() => model.Players) && model.Players.Count == 0)
            {
                // An empty player list ends the current game.
                this.Exit();
            }
        }

        private void OnRoundPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }
    }
}
