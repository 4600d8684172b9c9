/*
 * Turns game commands into calls on the two controllers given to Initialize. Game creation goes to
 * TheNeighbourhoodCtrl, while start, mode, exit and next go to GameCtrl. Initialize must run
 * before any of these commands, because until then both fields are null.
 */
using UnityEngine;
using SOLLETRO;

namespace TheNeighbourhood.GameLogic {
    public class GameLogicCommands : GameBehaviour, IGameLogicCommands {

        private TheNeighbourhoodCtrl _theNeighbourHoodCtrl;
        private GameCtrl _gameCtrl;

        public GameLogicCommands() {
            
        }

        #region Global methods

        /// <summary>
        /// The references are stored as given, with no null check, so a later command fails if
        /// either one is null.
        /// </summary>
        public void Initialize(TheNeighbourhoodCtrl theNeightbourhoodCtrl, GameCtrl gameCtrl) {
            _theNeighbourHoodCtrl = theNeightbourhoodCtrl;
            _gameCtrl = gameCtrl;
        }

        #endregion
        #region Commands

        public void CreateGame() {
            // Passes false as the isSolo flag and leaves changeState at its default of true, so
            // this command always creates a non-solo game.
            _theNeighbourHoodCtrl.CreateGame(false);
        }

        public void StartGame() {
            _gameCtrl.Go();
        }

        public void SetGameSettings(TheNeighbourhood.GameModel.GameMode mode) {
            _gameCtrl.SetGameMode(mode);
        }

        public void Exit() {
            _gameCtrl.Exit();
        }

        public void Next() {
            _gameCtrl.Next();
        }

        public void SetTeamName(TheNeighbourhood.GameModel.Team team, string name) {
            
        }

        public void JoinTeam(TheNeighbourhood.GameModel.Player player, TheNeighbourhood.GameModel.Team team) {
            
        }

        public void Taunt(TheNeighbourhood.GameModel.Player player) {
            
        }

        public void Aim(float angle, float power) {
            
        }

        public void Fire() {

        }

        #endregion
    }
}
