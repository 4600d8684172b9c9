/*
 * Checks the lobby: booting into the menu, phones connecting, leaving and coming back, the
 * master's sole control over creating and setting a game, and which messages each phone receives.
 * Each test boots a fresh game, connects phones by number, then presses buttons or feeds raw
 * lines. It asserts on the model, the active scene, and the last or only message of a kind that a
 * phone got. Phone 1 connects first and is the master, and phone 2 becomes master once phone 1
 * disconnects.
 */
using System.Linq;
using NDream.AirConsole;
using Newtonsoft.Json.Linq;
using SOLLETRO.Utils;
using TheNeighbourhood.GameLogic;
using TheNeighbourhood.GameModel;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Tests.Fixture;

namespace Tests
{
    public class LobbyTests
    {
        [Fact]
        public void BootReadiesTheModelInTheMenuWithItsControllersUpdatedEveryFrame()
        {
            // Boot returns the root controller; the game, round, AirConsole, command and event
            // controllers are components on it, and the sound manager sits in a child.
            TheNeighbourhoodCtrl ctrl = Boot();

            Assert.Equal(TheNeighbourhoodState.Menu, Model.State);
            Assert.NotNull(ctrl.GetComponent<GameCtrl>());
            Assert.NotNull(ctrl.GetComponent<RoundCtrl>());
            Assert.NotNull(ctrl.GetComponent<AirConsoleCtrl>());
            Assert.NotNull(ctrl.GetComponent<GameLogicCommands>());
            Assert.NotNull(ctrl.GetComponent<GameLogicEvents>());
            Assert.NotNull(ctrl.GetComponentInChildren<SoundManager>());

            bool fired = false;
            // A 0.5 s delay has not fired at 0.4 s but has by 0.6 s, so TimerUtil advances with
            // Program.Wait's simulated time.
            TimerUtil.instance.CreateDelay(0.5f, () => fired = true);
            Program.Wait(0.4f);
            Assert.False(fired);
            Program.Wait(0.2f);
            Assert.True(fired);
        }

        [Fact]
        public void PhonesJoinLeaveAndComeBackIntoTheirTeam()
        {
            Boot();
            // Progression stored for uid-2 before phone 2 connects becomes its player's level, 3,
            // and is sent back to that phone.
            AirConsole.instance.StorePersistentData("progression", JObject.Parse("{\"level\":3}"), "uid-2");
            Connect(1, 2);

            Player player = Model.Players.Single(p => p.Id == "2");
            Assert.Equal("Player2", player.Nickname);
            // A connecting player gets a colour other than White, which is the colour given once
            // the settings' colours run out.
            Assert.NotEqual(TheNeighbourhood.GameModel.Color.White, player.Color);
            Assert.Equal(3, player.ProgressionLevel);
            Assert.Equal(3, (int)Got(2, "progression").Last()["level"]);
            Assert.Equal("Player2", (string)Got(2, "config").Single()["nickname"]);
            // The config lists the teams in order, green then purple.
            Assert.Equal(new[] { "green", "purple" }, Got(2, "config").Single()["teams"].Select(t => (string)t["team"]));
            Assert.Equal("Menu", (string)Got(2, "view").Single()["view"]);
            Assert.True((bool)Got(1, "master").Last()["master"]);
            Assert.False((bool)Got(2, "master").Last()["master"]);

            Press(1, "buttoncreategame");
            Press(2, "buttonjointeam2");
            // Recorded messages are cleared so that the single team message asserted below is the
            // one sent on reconnecting, not the one sent on joining.
            Forget();
            Program.Feed("disconnect 2");
            Assert.DoesNotContain(player, Model.Players);
            Program.Feed("connect 2 Player2");
            // Reconnecting brings back the same Player object, in the team it had.
            Assert.Contains(player, Model.Players);
            Assert.Equal("purple", player.Team.Name);
            Assert.Equal("purple", (string)Got(2, "team").Single()["team_color"]);

            Program.Feed("disconnect 1");
            // With phone 1 gone, phone 2 is made master.
            Assert.True((bool)Got(2, "master").Last()["master"]);
        }

        [Fact]
        public void OnlyTheMasterCreatesAGame()
        {
            Boot();
            Connect(1, 2);

            // Phone 2 is not the master, so its press changes nothing.
            Press(2, "buttoncreategame");
            Assert.Equal(TheNeighbourhoodState.Menu, Model.State);

            Press(1, "buttoncreategame");
            // The short wait lets the Creation scene load.
            Program.Wait(0.1f);
            Assert.Equal(TheNeighbourhoodState.GameCreation, Model.State);
            Assert.Equal("Creation", SceneManager.GetActiveScene().name);
            Assert.Equal("GameCreation", (string)Got(1, "view").Last()["view"]);
            Assert.Equal("GameCreation", (string)Got(2, "view").Last()["view"]);
        }

        [Fact]
        public void JoiningATeamTellsThatPhone()
        {
            Boot();
            Connect(1, 2);
            Press(1, "buttoncreategame");

            Press(2, "buttonjointeam1");
            Assert.Equal("green", (string)Got(2, "team").Single()["team_color"]);
            // Only the phone that joined is told its team; team 1 is the model's TeamA, green.
            Assert.Empty(Got(1, "team"));
            Assert.Contains(Model.Players.Single(p => p.Id == "2"), GameCtrl.Model.TeamA.Players);
        }

        [Fact]
        public void TheMasterSetsTheGameAndLeavesIt()
        {
            Boot();
            Connect(1, 2);
            Press(1, "buttoncreategame");

            Press(1, "buttongamemodebo3");
            Assert.Equal(GameMode.Bo3, GameCtrl.Model.GameMode);
            Assert.Equal("bo3", (string)Got(2, "mode").Last()["mode"]);
            Press(1, "buttongamemodeinfinite");
            Assert.Equal("infinite", (string)Got(2, "mode").Last()["mode"]);
            // Phone 2 is not the master, so its Bo5 press leaves Infinite in place.
            Press(2, "buttongamemodebo5");
            Assert.Equal(GameMode.Infinite, GameCtrl.Model.GameMode);

            Press(1, "buttongamemodehighlatency");
            Assert.True((bool)Got(2, "latency").Last()["active"]);
            // The latency button toggles, so this second press turns the mode off.
            Press(1, "buttongamemodehighlatency");
            Assert.False(GameCtrl.Model.LatencyMode);
            Press(1, "buttongamemodemirror");
            Assert.True((bool)Got(2, "mirror").Last()["active"]);
            Assert.True(GameCtrl.Model.MirrorMode);

            // A comma-separated bab selection from the master is split into the list of available
            // babs.
            Program.Feed("1 {\"babSelectionChanged\":true,\"value\":\"Bob,Ted\"}");
            Assert.Equal(new[] { "Bob", "Ted" }, GameCtrl.Model.AvailableBabs);

            // Exit takes the model, the scene and phone 2's view back to Menu.
            Press(1, "buttonexit");
            Program.Wait(0.1f);
            Assert.Equal(TheNeighbourhoodState.Menu, Model.State);
            Assert.Equal("Menu", SceneManager.GetActiveScene().name);
            Assert.Equal("Menu", (string)Got(2, "view").Last()["view"]);
        }
    }
}
