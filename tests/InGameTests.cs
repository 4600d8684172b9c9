using System.Linq;
using NDream.AirConsole;
using TheNeighbourhood.GameLogic;
using TheNeighbourhood.GameModel;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Tests.Fixture;

namespace Tests
{
    public class InGameTests
    {
        [Fact]
        public void StartingTheGameLoadsTheMainSceneAndTheFirstRound()
        {
            StartGame();

            Assert.Equal(TheNeighbourhoodState.InGame, Model.State);
            Assert.Equal("Main", SceneManager.GetActiveScene().name);
            Assert.Equal(2, Object.FindObjectsOfType<TeamCtrl>().Length);
            Assert.Equal(RoundState.Started, RoundCtrl.Model.State);
            Assert.Equal(2, Object.FindObjectsOfType<TeamStructureCtrl>().Length);
            Program.Wait(2.1f);
            Assert.NotNull(RoundCtrl.Model.CurrentPlayer);
        }
    }
}
