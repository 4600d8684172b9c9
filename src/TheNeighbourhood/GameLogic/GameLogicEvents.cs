/*
 * Relays the static ModelReady and ErrorOccured events of TheNeighbourhoodCtrl as instance events,
 * raising them again with this component as the sender. Initialize subscribes to the static events
 * and OnDestroy unsubscribes. Without that, the static events would keep referencing a destroyed
 * component.
 */
using System;
using SOLLETRO;
using Debug = UnityEngine.Debug;

namespace TheNeighbourhood.GameLogic {
    public class GameLogicEvents : GameBehaviour, IGameLogicEvents {

        #region Events

        public event EventHandler<ModelReadyEventArgs> ModelReady;
        public event EventHandler<ErrorOccuredEventArgs> ErrorOccured;

        #endregion

        public GameLogicEvents() {
            
        }


        #region Commands

        /// <summary>
        /// Initialize object, with required data
        /// </summary>
        public void Initialize() {
            // Each call adds a handler, so calling Initialize twice relays every event twice.
            TheNeighbourhoodCtrl.ModelReady += OnModelReady;
            TheNeighbourhoodCtrl.ErrorOccured += OnErrorOccured;
        }

        #endregion
        #region Monobehaviour methods

        private void OnDestroy() {
            TheNeighbourhoodCtrl.ModelReady -= OnModelReady;
            TheNeighbourhoodCtrl.ErrorOccured -= OnErrorOccured;
        }
        #endregion
        #region Broadcast methods

        private void OnModelReady(object sender, ModelReadyEventArgs args) {
            // The handler is copied to a local before the null check, so one that is removed
            // between the check and the call cannot cause a null invocation.
            EventHandler<ModelReadyEventArgs> evt = ModelReady;
            if (evt != null) {
                evt(this, args);
            }
        }

        private void OnErrorOccured(object sender, ErrorOccuredEventArgs args) {
            EventHandler<ErrorOccuredEventArgs> evt = ErrorOccured;
            if (evt != null) {
                evt(this, args);
            }
        }
        #endregion
    }
}
