/*
 * Plays whole rounds through the game's controllers and checks what follows from them: a
 * best-of-three decided by toppling one team, a solo game whose bot aims and then fires, and an ad
 * shown at round start. Each test starts the game through fixture helpers and advances simulated
 * time with Program.Wait. It then reads controller models, scene names, the messages returned by
 * Got and the recorded web requests. Topple and ScoreText are the local helpers: one tips a team's
 * characters over, the other reads the score digits from the InGame view.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using NDream.AirConsole;
using Newtonsoft.Json.Linq;
using TheNeighbourhood.GameLogic;
using TheNeighbourhood.GameModel;
using TheNeighbourhood.GameView;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Tests.Fixture;

namespace Tests
{
    public class RoundTests
    {
        [Fact]
        public void ATeamWithoutBabsLosesTheRoundAndTwoWinsEndABestOfThree()
        {
            // The best-of-three mode button is pressed by player 1 inside the callback given to
            // StartGame.
            StartGame(() => Press(1, "buttongamemodebo3"));
            Program.Wait(2.1f);
            // The first round and both teams are kept here so later assertions still reach them
            // after RoundCtrl.Model is replaced; the same Team objects go on to count the second
            // win.
            Round first = RoundCtrl.Model;
            Team loser = first.Teams[0], winner = first.Teams[1];
            // Recorded requests are cleared so that the single request checked after the topple is
            // the one the round end produced.
            WWW.made.Clear();
            Forget();

            Topple(loser);

            Assert.Equal(RoundState.Ended, first.State);
            Assert.Equal(1, winner.GameScore);
            Assert.Equal(0, loser.GameScore);
            Assert.All(winner.Structure.Characters, c => Assert.Equal(CharacterState.Dance, c.State));
            // ScoreText yields the first team's score, then the second's: the loser (Teams[0]) has
            // 0 and the winner 1.
            Assert.Equal(new[] { "0", "1" }, ScoreText());
            Assert.Equal("Ended", (string)Got(1, "view").Last()["view"]);
            Assert.Equal("Ended", (string)Got(2, "view").Last()["view"]);
            JToken stored = null;
            // The handler is attached before the request, and the assertions right after it expect
            // it to have run by the time RequestPersistentData returns.
            AirConsole.instance.onPersistentDataLoaded += data => stored = data;
            AirConsole.instance.RequestPersistentData(new List<string> { "uid-1", "uid-2" });
            Assert.Equal(1, (int)stored["uid-1"]["progression"]["level"]);
            Assert.Equal(1, (int)stored["uid-2"]["progression"]["level"]);
            // Assert.Single both checks that exactly one request was made since the clear and
            // returns it.
            WWW stats = Assert.Single(WWW.made);
            Assert.Equal("https://stats.example/api/v1/stats", stats.url);
            JObject body = JObject.Parse(Encoding.ASCII.GetString(stats.postData));
            // Both teams play the House structure and the centre holds Shield, matching the
            // Creation selectors that Scenes builds; "looser" is the key as the payload spells it.
            Assert.Equal("House", (string)body["winner"]);
            Assert.Equal("House", (string)body["looser"]);
            Assert.Equal("Shield", (string)body["central"]);

            Press(1, "buttonnextround");
            // Device 2 sees "loading" as soon as the button is pressed, before any time passes.
            Assert.Equal("loading", (string)Got(2, "view").Last()["view"]);
            Program.Wait(1f);
            // A new Round model replaces the first one, while the teams kept earlier remain the
            // ones whose GameScore grows.
            Assert.NotSame(first, RoundCtrl.Model);
            Assert.Equal(RoundState.Started, RoundCtrl.Model.State);
            Assert.Equal("Main", SceneManager.GetActiveScene().name);
            Assert.Equal(GameState.Started, GameCtrl.Model.State);

            Program.Wait(TNBH.TimeBeforePlaying + TNBH.TutorialDisplayDuration + 0.1f); // round 2 is played at progression 1
            Topple(loser);
            Assert.Equal(2, winner.GameScore);
            // The second win reaches two, which ends the best-of-three game.
            Assert.Equal(GameState.Ended, GameCtrl.Model.State);

            Press(1, "buttonstopgame");
            Program.Wait(1f);
            Assert.Equal(TheNeighbourhoodState.Menu, Model.State);
            Assert.Equal("Menu", SceneManager.GetActiveScene().name);
            Assert.Equal("Menu", (string)Got(2, "view").Last()["view"]);
        }

        [Fact]
        public void SoloPlaysAgainstABotThatAimsAndFiresOnItsTurn()
        {
            // Device 1 connects alone and picks solo, so the second player must be the bot the
            // game adds.
            Boot();
            Connect(1);
            Program.Wait(1.1f);
            Press(1, "buttonsolo");
            Program.Wait(1.2f);

            Assert.True(GameCtrl.Model.IsSolo);
            Assert.Equal("green", (string)Got(1, "team").Last()["team_color"]);
            // The bot is found by the fixed id "150"; Single fails if either player is missing or
            // duplicated.
            Player me = Model.Players.Single(p => p.Id == "1"), bot = Model.Players.Single(p => p.Id == "150");
            Assert.Equal("Bot", bot.Nickname);
            Assert.NotEqual(me.Team, bot.Team);
            Assert.Equal(RoundState.Started, RoundCtrl.Model.State);
            // The loop gives up after 40 seconds of simulated time, stepping one frame at a time.
            for (float t = 0; t < 40 && RoundCtrl.Model.CurrentPlayer != bot; t += Program.FrameTime)
                Program.Wait(Program.FrameTime); // the bot's turn, after the player's first turn times out if it comes first
            PlayerCtrl botCtrl = RoundCtrl.CurrentPlayerCtrl;
            Assert.Same(bot, botCtrl.Model);
            BulletCtrl fired = null;
            // The Fired handler is attached before the waits so a shot made during them is
            // captured.
            botCtrl.Fired += (sender, e) => fired = e.BulletCtrl;

            // After 3.1 seconds of its turn the bot is still aiming and has not fired; by 5.1
            // seconds it has fired a launched bullet.
            Program.Wait(3.1f);
            Assert.Equal(WeaponState.Aim, botCtrl.CharacterCtrl.WeaponCtrl.Model.State);
            Assert.Null(fired);
            Program.Wait(2f);
            Assert.NotNull(fired);
            Assert.Equal(BulletState.Launched, fired.Model.State);
        }

        [Fact]
        public void ARoundStartShowsAnAdThatPausesAndMutesTheGameWhileItShows()
        {
            AudioMixer mixer = null;
            List<(float Scale, float Volume)> shown = new List<(float, float)>();
            // The mixer and the ad handler are set up inside StartGame's callback, so they are in
            // place before the round's ad can show.
            StartGame(() =>
            {
                mixer = Get<AudioMixer>(Object.FindObjectOfType<SoundManager>(), "_masterMixer");
                AirConsole.instance.onAdShow += () =>
                {
                    float volume;
                    mixer.GetFloat("masterVolume", out volume);
                    shown.Add((Time.timeScale, volume));
                };
            });

            Assert.Equal(RoundState.Started, RoundCtrl.Model.State);
            // Exactly one ad showed, and while it showed the time scale was 0 and masterVolume was
            // -80.
            Assert.Equal((0f, -80f), Assert.Single(shown));
            // Once the ad is over, time runs at scale 1 again and masterVolume is back to 0.
            Assert.Equal(1f, Time.timeScale);
            float after;
            Assert.True(mixer.GetFloat("masterVolume", out after));
            Assert.Equal(0f, after);
        }

        /// <summary>
        /// Tilts every bab of the team past 20°, as physics would when its floor goes, and lets a frame pass
        /// </summary>
        static void Topple(Team team)
        {
            // Only controllers whose model belongs to this team's structure are tilted, each to
            // 30° around z with its y rotation kept; ToList collects them before any transform
            // changes.
            foreach (CharacterCtrl bab in Object.FindObjectsOfType<CharacterCtrl>().Where(c => team.Structure.Characters.Contains(c.Model)).ToList())
                bab.transform.localEulerAngles = new Vector3(0, bab.transform.localEulerAngles.y, 30);
            // The short wait lets the game notice the tilted characters before the caller asserts.
            Program.Wait(0.1f);
        }

        /// <summary>
        /// The scores of the round's first and second team, as the InGame view shows them
        /// </summary>
        static string[] ScoreText()
        {
            // Only the first _scores label is read; each digit run between '>' and '<' is one
            // score, so markup such as "<b>0</b>-<b>1</b>" yields "0" and "1".
            return Regex.Matches(Get<Text[]>(Object.FindObjectOfType<InGame>(), "_scores")[0].text, ">(\\d+)<").Select(m => m.Groups[1].Value).ToArray();
        }
    }
}
