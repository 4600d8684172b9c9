/*
 * Drives the whole game through simulated phones and a simulated clock, checking what happens once
 * a game starts: the start rule, each round's structures and babs, how turns pass, and the views,
 * camera and sounds. Each test starts from Boot or StartGame, presses controller buttons by phone
 * number and advances time with Program.Wait. It then reads the model, the active scene, scene
 * objects, or the messages each phone got. Presses, waits and assertions follow each other in
 * order, so moving an assertion across a wait changes what it sees.
 */
using System.Linq;
using NDream.AirConsole;
using Newtonsoft.Json.Linq;
using TheNeighbourhood.GameLogic;
using TheNeighbourhood.GameModel;
using TheNeighbourhood.GameView;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Tests.Fixture;

namespace Tests
{
    public class InGameTests
    {
        [Fact]
        public void StartingTheGameNeedsAPlayerInEachTeamThenLoadsTheMainSceneAndTheFirstRound()
        {
            // Phone 1 connects first and so is the master; only the master's create and start
            // presses work.
            Boot();
            Connect(1, 2);
            Program.Wait(1.1f);
            Press(1, "buttoncreategame");
            Press(1, "buttonjointeam1");
            // Only team 1 has a player, so this start is refused; the NotEnoughPlayersException
            // built below is only used to compare its message with the error popup's.
            Press(1, "buttonstartgame");
            Program.Wait(1.2f);
            Assert.Equal(TheNeighbourhoodState.GameCreation, Model.State);
            Assert.Equal(new NotEnoughPlayersException(1).Message, Object.FindObjectOfType<ErrorPopup>().Message);

            Press(2, "buttonjointeam2");
            Connect(3); // in no team, a second before the game is on
            // Log returns what was logged while the lambda ran, so this start, with phone 3
            // connected but in no team, must log no error.
            string log = Log(() =>
            {
                Press(1, "buttonstartgame");
                Program.Wait(1.2f);
            });
            Assert.DoesNotContain("[error]", log);
            Assert.Equal(TheNeighbourhoodState.InGame, Model.State);
            Assert.Equal("Main", SceneManager.GetActiveScene().name);
            // The names are sorted because FindObjectsOfType gives them in no set order.
            Assert.Equal(new[] { "green", "purple" }, Object.FindObjectsOfType<TeamCtrl>().Select(t => t.Model.Name).OrderBy(n => n));
            Assert.Equal(RoundState.Started, RoundCtrl.Model.State);
            Assert.Equal(1, RoundCtrl.Model.Number);
            // CurrentPlayer is checked only after this further wait, which lets the first turn be
            // handed out.
            Program.Wait(2.1f);
            Assert.NotNull(RoundCtrl.Model.CurrentPlayer);
        }

        [Fact]
        public void RoundStructuresFollowTheSelectorsTheMirrorAndPremium()
        {
            // StartGame runs the lambda while the game is still in creation; without premium both
            // teams end with House, even though the master picked Villa for the first.
            StartGame(() => SelectStructures(false));
            Assert.Equal(new[] { "House", "House" }, TeamStructureNames());

            StartGame(() =>
            {
                // With phone 2 premium the Villa pick stands, and phone 1, the master, is sent a
                // premium message whose value is true.
                AirConsole.instance.SetPremium(2);
                SelectStructures(false);
            });
            Assert.True((bool)Got(1, "premium").Single()["value"]);
            Assert.Equal(new[] { "Villa", "House" }, TeamStructureNames());

            // The extra arguments are central structure names; left then up on the master's phone
            // lands on Shield, and mirror mode gives the second team the first team's Villa.
            StartGame(() =>
            {
                AirConsole.instance.SetPremium(2);
                SelectStructures(true);
                Press(1, "buttonleft");
                Press(1, "buttonup");
            }, "Shield", "Boost");
            Assert.Equal(new[] { "Villa", "Villa" }, TeamStructureNames());
            Assert.Equal("Shield", RoundCtrl.Model.CentralStructure.Name);
            // The Shield central structure carries a ShieldPowerupCtrl under its BasePowerupCtrl.
            Assert.IsType<ShieldPowerupCtrl>(Object.FindObjectOfType<BasePowerupCtrl>().GetComponentInChildren<AbstractPowerupCtrl>());

            // A jointed material of a type with no properties leaves its structure's setup going
            NeutralStructureCtrl shop = new GameObject("Shop").AddComponent<NeutralStructureCtrl>();
            GameObject shelf = Scenes.Node("Shelf", shop.gameObject);
            // Program.Set writes the private _materialType field directly, and the FixedJoint2D
            // added next makes the shelf jointed.
            Program.Set(shelf.AddComponent<StructureMaterialCtrl>(), "_materialType", MaterialType.Furniture);
            shelf.AddComponent<FixedJoint2D>();
            Scenes.Wood(Scenes.Node("Roof", shop.gameObject));
            // Setup has to finish without throwing; the model then takes the GameObject's name,
            // Shop.
            shop.Setup();
            Assert.Equal("Shop", ((Structure)shop.GetModel()).Name);
        }

        /// <summary>
        /// The master picks Villa for the first team and House for the second
        /// </summary>
        static void SelectStructures(bool mirror)
        {
            // These are counted moves through the structure selectors, so changing their number or
            // order changes what TeamStructureNames returns.
            Press(1, "buttonstructures");
            Press(1, "buttonup");
            Press(1, "buttonup");
            Press(1, "buttonright");
            Press(1, "buttonright");
            Press(1, "buttonup");
            if (mirror)
                Press(1, "buttongamemodemirror");
        }

        [Fact]
        public void BabsTakeTheTeamColourAndFollowProgressionStreamModeAndAllowedBabs()
        {
            // In a default game each team gets a full set of babs named bab in its own colour, and
            // the round has a timeout.
            StartGame();
            foreach (TeamCtrl team in Object.FindObjectsOfType<TeamCtrl>())
            {
                Assert.Equal(TNBH.MaxNumberOfCharactersPerTeam, team.Model.Structure.Characters.Count);
                CharacterCtrl bab = TheNeighbourhoodCtrl.FindSingleControllerOf<Character, CharacterCtrl>(team.Model.Structure.Characters[0]);
                Assert.Equal("bab", bab.Name);
                Assert.Equal(ColorUtils.ModelToUnityColor(team.Model.Color), bab.Color);
            }
            Assert.True(RoundCtrl.Model.HasTimeout);

            // Program.Feed sends a raw message from phone 1; this bab selection makes every bab
            // tom.
            StartGame(() => Program.Feed("1 {\"babSelectionChanged\":true,\"value\":\"tom\"}"));
            Assert.All(Object.FindObjectsOfType<CharacterCtrl>(), c => Assert.Equal("tom", c.Name));

            // High-latency mode also leaves every bab named tom.
            StartGame(() => Press(1, "buttongamemodehighlatency"));
            Assert.All(Object.FindObjectsOfType<CharacterCtrl>(), c => Assert.Equal("tom", c.Name));

            // The game is built by hand here rather than with StartGame, so that progression for
            // uid-1 is stored after Boot and before the phones connect.
            Boot();
            AirConsole.instance.StorePersistentData("progression", JObject.Parse("{\"level\":1}"), "uid-1");
            Connect(1, 2);
            Program.Wait(1.1f);
            Press(1, "buttoncreategame");
            Press(1, "buttonjointeam1");
            Press(2, "buttonjointeam2");
            Press(1, "buttonstartgame");
            Program.Wait(1.2f);
            Assert.All(Object.FindObjectsOfType<CharacterCtrl>(), c => Assert.Equal("tom", c.Name));
            // With this stored progression, unlike the default game above, the round has no
            // timeout.
            Assert.False(RoundCtrl.Model.HasTimeout);
        }

        [Fact]
        public void TurnsGoToTheNextTeamPlayerAndBabAndTellThePhones()
        {
            Boot();
            // There are two phones per team, so the turn order below can show a team's next turn
            // going to its other player.
            Connect(1, 2, 3, 4);
            Program.Wait(1.1f);
            Press(1, "buttoncreategame");
            Press(1, "buttonjointeam1");
            Press(3, "buttonjointeam1");
            Press(2, "buttonjointeam2");
            Press(4, "buttonjointeam2");
            Press(1, "buttonstartgame");
            Program.Wait(3.3f);

            Player first = RoundCtrl.Model.CurrentPlayer;
            Character firstBab = first.CurrentCharacter;
            // A player's Id is its phone number as a string, and that number is used to look up
            // its messages.
            int phone = int.Parse(first.Id);
            Assert.Equal("yourturn", (string)Got(phone, "view").Last()["view"]);
            Assert.Equal("WeaponCtrl", (string)Got(phone, "weapon").Last()["name"]);
            // The current bab still has living teammates, so suicide is not offered.
            Assert.False((bool)Got(phone, "suicide").Last()["can"]);
            // Each other phone is told whether the turn belongs to a teammate or to an enemy.
            foreach (Player other in Model.Players.Where(p => p != first))
                Assert.Equal(other.Team == first.Team ? "mateturn" : "enemyturn", (string)Got(int.Parse(other.Id), "view").Last()["view"]);

            // Nobody plays: the turn is missed once its time is out
            Program.Wait(TNBH.MaxTurnTime - 1);
            Assert.Same(first, RoundCtrl.Model.CurrentPlayer);
            Assert.True(RoundCtrl.Model.Cooldown > TNBH.MaxTurnTime - 2);
            Program.Wait(1.1f);
            // A missed turn still passes the turn to the other team.
            Player second = RoundCtrl.Model.CurrentPlayer;
            Assert.NotEqual(first.Team, second.Team);

            // The next turn comes once the fired bullet and the structures stand still
            BulletCtrl bullet = Fire();
            Assert.True(bullet.IsMoving);
            // Landing alone does not end the turn while the bullet's body still moves; only once
            // its velocity is zeroed does the next turn come, TimeBeforeNextTurn later.
            bullet.Model.Land();
            Program.Wait(2f);
            Assert.Same(second, RoundCtrl.Model.CurrentPlayer);
            bullet.Body.velocity = Vector2.zero;
            Program.Wait(TNBH.TimeBeforeNextTurn + 0.1f);
            Player third = RoundCtrl.Model.CurrentPlayer;
            // The turn comes back to the first team, but to its other player and with a bab other
            // than the one played first.
            Assert.Equal(first.Team, third.Team);
            Assert.NotSame(first, third);
            Assert.NotSame(firstBab, third.CurrentCharacter);
        }

        [Fact]
        public void ViewsCameraAndSoundsFollowTheGame()
        {
            StartGame(() =>
            {
                // Settings are read on the creation screen before the start; Get reads a
                // component's private field by name, and team A lists Player1.
                Press(1, "buttongamemodebo3");
                Creation creation = Object.FindObjectOfType<Creation>();
                Assert.Equal("Best of 3", Get<Text>(creation, "_gameMode").text);
                Assert.Equal("Player1", Get<Transform>(creation, "_teamAPlayers").GetComponentInChildren<PlayerListItem>().GetComponentInChildren<Text>().text);
            });
            InGame view = Object.FindObjectOfType<InGame>();
            Assert.Equal("- Best of 3 -", Get<Text[]>(view, "_modes")[0].text);
            // The score line shows each team's score inside a rich-text colour tag of that team's
            // colour, 0 - 0 before any round ends.
            Assert.Equal(string.Format("<color={0}>0</color> - <color={1}>0</color>", ColorUtils.HexString(RoundCtrl.Model.Teams[0].Color),
                ColorUtils.HexString(RoundCtrl.Model.Teams[1].Color)), Get<Text[]>(view, "_scores")[0].text);
            SoundManager sounds = Object.FindObjectOfType<SoundManager>();
            // While players aim, music slot 1 plays the aiming clip.
            Assert.Same(Get<AudioClip>(sounds, "_aimingMusic"), Get<AudioSource>(sounds, "_musicSlot1").clip);

            Program.Wait(2.1f);
            Player player = RoundCtrl.Model.CurrentPlayer;
            // Once the first turn is handed out, the view names its player and the player-changed
            // sound plays.
            Assert.Equal(player.Nickname + "'s turn", Get<Text>(view, "_currentPlayer").text);
            Assert.True(Get<AudioSource>(sounds, "_playerChanged").isPlaying);
            Program.Wait(3f);
            Vector3 bab = RoundCtrl.CurrentPlayerCtrl.CharacterCtrl.transform.position;
            Vector3 camera = Object.FindObjectOfType<CameraCtrl>().transform.position;
            // Three seconds later the camera is within one unit of the current bab along x.
            Assert.True(Mathf.Abs(camera.x - bab.x) < 1f, camera + " follows " + bab);
            Assert.Equal("27", Get<Text>(view, "_cooldown").text);
        }

        static string[] TeamStructureNames()
        {
            // The names follow the order of the round's teams, first team then second, as the
            // assertions above expect.
            return RoundCtrl.Model.Teams.Select(t => t.Structure.Name).ToArray();
        }
    }
}
