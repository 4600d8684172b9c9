/*
 * Exercises the game model on its own, without scenes: players and their colours, a game's start
 * rules and modes, a round's turn order and end, shots, materials and powerups. xUnit builds a new
 * instance for each test, so every test gets its own neighbourhood made with the settings' player
 * colours. NewGame creates a game on it and fills its green and purple teams. StartRound starts
 * the next round and gives each team's structure new characters and the round a central structure
 * before turns are taken. The assertions follow the model's state changes step by step, so the
 * order of calls in each test is part of what is checked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TheNeighbourhood.GameModel;
using Xunit;

using Hood = TheNeighbourhood.GameModel.TheNeighbourhood;

namespace Tests
{
    /// <summary>
    /// The rules of the game model, driven as the game's controllers drive it
    /// </summary>
    public class ModelTests
    {
        // As TheNeighbourhoodCtrl makes it: with the settings' player colours
        private readonly Hood _hood = new Hood(ColorUtils.UnityToModelColors(TNBH.PlayerColors));
        /// <summary>
        /// These are the current game's green and purple teams, set by NewGame and null until it
        /// runs.
        /// </summary>
        private Team _green;
        private Team _purple;

        // ---- Players ----

        [Fact]
        public void Players_SameIdIsRefused_EachSettingsColourIsGivenOnceThenWhite_ALeaversColourIsGivenAgain()
        {
            // Players are added up to the number of settings colours, and each one gets one of
            // those colours.
            IList<Color> settings = ColorUtils.UnityToModelColors(TNBH.PlayerColors);
            var given = new List<Color>();
            for (int i = 0; i < settings.Count; i++)
            {
                var player = new Player("p" + i);
                Assert.True(_hood.AddPlayer(player));
                given.Add(player.Color);
            }

            // A second player with id p0 is refused, and the count stays the same.
            Assert.False(_hood.AddPlayer(new Player("p0")));
            Assert.Equal(settings.Count, _hood.Players.Count);

            Assert.Equal(settings.Count, given.Distinct().Count());
            Assert.All(given, c => Assert.Contains(c, settings));
            var late = new Player("late");
            // The colours are used up, so the next player gets White.
            _hood.AddPlayer(late);
            Assert.Equal(Color.White, late.Color);

            // Removing late frees nothing, but removing the first player, p0, frees given[0],
            // which is the colour the next player then gets.
            _hood.RemovePlayer(late);
            _hood.RemovePlayer(_hood.Players[0]);
            var back = new Player("back");
            _hood.AddPlayer(back);
            Assert.Equal(given[0], back.Color);
        }

        [Fact]
        public void Players_JoiningInGameGoesToTheSmallestTeam_AndCanLeaveIt()
        {
            // Green has two players and purple one, so a player who joins during the game goes to
            // purple.
            NewGame(2, 1).Start();

            var late = new Player("late");
            _hood.AddPlayer(late);
            Assert.Same(_purple, late.Team);
            Assert.Contains(late, _purple.Players);

            late.LeaveTeam();
            Assert.False(late.HasTeam);
            Assert.DoesNotContain(late, _purple.Players);

            // Leaving the neighbourhood leaves the team too
            Player gone = _green.Players[0];
            _hood.RemovePlayer(gone);
            Assert.Null(gone.Team);
            Assert.DoesNotContain(gone, _green.Players);
        }

        // ---- Game ----

        [Fact]
        public void Game_StartNeedsEveryTeam_LocksSettings_NextWaitsForTheRoundEnd_ExitGoesToMenu()
        {
            // Only green has a player, so Start throws and the game stays Initialized.
            Game game = NewGame(1, 0);
            Assert.Throws<NotEnoughPlayersException>(() => game.Start());
            Assert.Equal(GameState.Initialized, game.State);

            AddPlayers(_purple, 1);
            game.GameMode = GameMode.Bo3;
            game.LatencyMode = true;
            Assert.True(game.Start());
            Assert.Equal(TheNeighbourhoodState.InGame, _hood.State);

            // Once the game has started, mode, latency and mirror no longer change; each assertion
            // below reads the value set before the start.
            game.GameMode = GameMode.Infinite;
            game.LatencyMode = false;
            game.MirrorMode = true;
            Assert.Equal(GameMode.Bo3, game.GameMode);
            Assert.True(game.LatencyMode);
            Assert.False(game.MirrorMode);

            // The round that just started has not ended, so Next throws.
            game.StartNextRound();
            Assert.Throws<WrongStateException>(() => game.Next());

            // Exit cancels the running round and takes the players out of the teams.
            game.Exit();
            Assert.Equal(TheNeighbourhoodState.Menu, _hood.State);
            Assert.Equal(RoundState.Cancelled, game.CurrentRound.State);
            Assert.Empty(_green.Players);
        }

        [Theory]
        [InlineData(GameMode.Bo3, 3)]
        [InlineData(GameMode.Bo5, 5)]
        [InlineData(GameMode.Infinite, 12)] // never runs out: a round is added as each starts
        public void Game_HasItsModesNumberOfRounds(GameMode mode, int rounds)
        {
            Game game = NewGame(1, 1);
            game.GameMode = mode;
            game.Start();

            // Rounds are started one by one and numbered from 1; in Infinite mode the twelfth
            // start still succeeds.
            for (int number = 1; number <= rounds; number++)
            {
                game.StartNextRound();
                Assert.Equal(number, game.CurrentRound.Number);
            }
            // For Bo3 the fourth start, and for Bo5 the sixth, is past the mode's number of rounds
            // and throws.
            if (mode != GameMode.Infinite)
                Assert.Throws<ArgumentOutOfRangeException>(() => game.StartNextRound());
        }

        // ---- Round ----

        [Fact]
        public void Round_TurnsAlternateTeams_AndCyclePlayersAndLivingCharacters()
        {
            // Green has two players and purple one, and each team has three characters.
            Game game = NewGame(2, 1);
            game.Start();
            Round round = StartRound(game, 3);
            Character[] greens = _green.Structure.Characters.ToArray();
            Character[] purples = _purple.Structure.Characters.ToArray();

            var players = new List<Player>();
            var characters = new List<Character>();
            // Green plays player 0 with greens[0]. Its next turn goes to player 1, which skips the
            // dead greens[1] and plays greens[2]. Then player 0 comes back round to greens[0].
            // Purple's single player goes through purples[0], [1] and [2].
            for (int turn = 0; turn < 6; turn++)
            {
                if (turn == 2)
                    greens[1].Die(); // after each team played once
                Player player = round.Turn();
                // Each turn's player belongs to the round's current team and has IsTurn set, which
                // the previous player loses.
                Assert.Same(round.CurrentTeam, player.Team);
                Assert.True(player.IsTurn);
                if (turn > 0)
                {
                    Assert.NotSame(players[turn - 1].Team, player.Team);
                    Assert.False(players[turn - 1].IsTurn);
                }
                players.Add(player);
                characters.Add(player.CurrentCharacter);
            }

            Player[] greenPlayers = _green.Players.ToArray();
            Assert.Equal(new[] { greenPlayers[0], greenPlayers[1], greenPlayers[0] }, players.Where(p => p.Team == _green));
            Assert.Equal(new[] { greens[0], greens[2], greens[0] }, characters.Where(greens.Contains));
            Assert.Equal(purples, characters.Where(purples.Contains));
        }

        [Fact]
        public void Round_LastCharacterLeftLetsItsPlayerSuicide()
        {
            // With one player per team and two characters each, turns alternate between the two
            // players.
            Game game = NewGame(1, 1);
            game.Start();
            Round round = StartRound(game, 2);

            Player player = round.Turn();
            // While another of its characters lives the player cannot suicide; once that character
            // dies during its turn, it can.
            Assert.False(player.CanSuicide);
            player.Team.Structure.Characters[1].Die(); // its other character falls during its turn
            Assert.True(player.CanSuicide);

            // A player cannot suicide when it is not its turn, and the first player can again on
            // its next turn, with one character left.
            Player other = round.Turn();
            Assert.False(other.CanSuicide);
            Assert.False(player.CanSuicide);

            Assert.Same(player, round.Turn());
            Assert.True(player.CanSuicide);
        }

        // losers: the team that loses each round, G(reen) or P(urple); the game ends with the last one
        [Theory]
        [InlineData(GameMode.Bo3, "PGP")]
        [InlineData(GameMode.Bo5, "PGPP")]
        public void Round_TeamWithoutCharactersLoses_GameEndsAtItsModesWins_LoserPlaysFirstNext(GameMode mode, string losers)
        {
            Game game = NewGame(1, 1);
            game.GameMode = mode;
            game.Start();

            // This is null in the first round, where no team has lost yet.
            Team previousLoser = null;
            for (int i = 0; i < losers.Length; i++)
            {
                Team loser = losers[i] == 'G' ? _green : _purple;
                Round round = StartRound(game, 2);
                RoundEndedEventArgs ended = null;
                round.RoundEnded += (sender, args) => ended = args;

                round.Turn();
                // From the second round on, the team that lost the previous round plays first.
                if (previousLoser != null)
                    Assert.Same(previousLoser, round.CurrentTeam);

                Character[] characters = loser.Structure.Characters.ToArray();
                characters[0].Die();
                // The round goes on while the loser has a character left, and ends with the second
                // death.
                Assert.Equal(RoundState.Started, round.State);
                characters[1].Die();
                Assert.Equal(RoundState.Ended, round.State);
                Assert.Same(loser, ended.OtherTeam);
                Assert.NotSame(loser, ended.VictoriousTeam);

                // For Bo3 PGP, green wins, then purple, then green, so green reaches two wins in
                // the third round and the game ends; Bo5 PGPP ends on green's third win in the
                // fourth round. Next returns true while more rounds follow and false at the end.
                bool last = i == losers.Length - 1;
                Assert.Equal(last, ended.GameEnded);
                Assert.Equal(last ? GameState.Ended : GameState.Started, game.State);
                Assert.Equal(!last, game.Next());
                previousLoser = loser;
            }
        }

        // ---- Characters, weapons, bullets ----

        [Fact]
        public void Shot_NoAimOrFireWhenDeadOrFiring_BulletEndsPastMaxBouncesOrHitPoints()
        {
            var weapon = new Weapon("Babzooka", "");
            var character = new Character("Bab", weapon);
            Bullet bullet = NewBullet(2);
            weapon.Reload(bullet);

            // Once fired, neither the character nor the weapon can aim or fire again.
            Assert.True(character.Aim());
            Assert.True(character.Fire());
            Assert.Equal(BulletState.Launched, bullet.State);
            Assert.False(character.Aim());
            Assert.False(character.Fire());
            Assert.False(weapon.Aim());
            Assert.Equal(CharacterState.Fire, character.State);
            Assert.Equal(WeaponState.Fire, weapon.State);

            // With maxBounces 2, the first two bounces return false and the third returns true;
            // with a negative maximum Bounce never returns true.
            Assert.False(bullet.Bounce());
            Assert.False(bullet.Bounce());
            Assert.True(bullet.Bounce());
            Bullet endless = NewBullet(-1);
            for (int i = 0; i < 20; i++)
                Assert.False(endless.Bounce());

            // 6 damage leaves the bullet launched, and 4 more, 10 in all, destroys it.
            bullet.TakeDamages(6);
            Assert.Equal(BulletState.Launched, bullet.State);
            bullet.TakeDamages(4);
            Assert.Equal(BulletState.Destroyed, bullet.State);

            character.Standby(); // the next turn
            Assert.True(character.Aim());
            // A dead character cannot aim or fire, and its weapon stays in Aim.
            character.Die();
            Assert.False(character.Aim());
            Assert.False(character.Fire());
            Assert.Equal(CharacterState.Dead, character.State);
            Assert.Equal(WeaponState.Aim, weapon.State);
        }

        // ---- Materials ----

        [Fact]
        public void Material_GoodThenDamagedBelow60Percent_DestroyedAt0_NeverDamagedBeyondItsHitPoints()
        {
            // This material has 100 hit points, and TakeDamages returns the damage actually taken.
            var material = new StructureMaterial(1f, 0.05f, 0f, 100, false);

            // 40 damage leaves 60 hit points, still Good; 1 more leaves 59, Damaged; 58 more
            // leaves 1.
            Assert.Equal(40, material.TakeDamages(40));
            Assert.Equal(StructureMaterialState.Good, material.State); // 60 %
            Assert.Equal(1, material.TakeDamages(1));
            Assert.Equal(StructureMaterialState.Damaged, material.State); // 59 %
            Assert.Equal(58, material.TakeDamages(58));
            Assert.Equal(StructureMaterialState.Damaged, material.State); // 1 %

            // A huge hit takes only the last point and destroys the material; later hits take
            // nothing.
            Assert.Equal(1, material.TakeDamages(int.MaxValue));
            Assert.Equal(0, material.HitPoints);
            Assert.Equal(StructureMaterialState.Destroyed, material.State);
            Assert.Equal(0, material.TakeDamages(5));
            Assert.Equal(0, material.HitPoints);
        }

        // ---- Powerups ----

        [Fact]
        public void Powerup_SecondOfAKindThatCantStackRefreshesTheFirst_DeactivationRemovesIt()
        {
            // Every powerup made by NewPowerup lasts 3 turns, and these shields cannot stack.
            var team = new Team("green", Color.White);
            Powerup shield = NewPowerup("Shield", false);
            Assert.True(shield.Activate(team));
            shield.Duration--; // a turn used it

            // A second shield is refused; the first stays the only powerup and its duration goes
            // back to 3.
            Assert.False(NewPowerup("Shield", false).Activate(team));
            Assert.Equal(new[] { shield }, team.Powerups);
            Assert.Equal(3, shield.Duration);

            Powerup bombs = NewPowerup("RainOfBombs", true), moreBombs = NewPowerup("RainOfBombs", true);
            // Stackable powerups of the same kind both activate.
            Assert.True(bombs.Activate(team));
            Assert.True(moreBombs.Activate(team));

            // Deactivating the shield removes only that one, which leaves both bomb powerups in
            // their order.
            shield.Deactivate();
            Assert.Equal(new[] { bombs, moreBombs }, team.Powerups);
        }

        // ---- Helpers ----

        // A game in creation whose green and purple teams have these numbers of players
        private Game NewGame(int greenPlayers, int purplePlayers)
        {
            _hood.CreateGame(false);
            Game game = _hood.CurrentGame;
            // Teams[0] is green and Teams[1] is purple.
            _green = game.Teams[0];
            _purple = game.Teams[1];
            AddPlayers(_green, greenPlayers);
            AddPlayers(_purple, purplePlayers);
            return game;
        }

        private void AddPlayers(Team team, int count)
        {
            for (int i = 0; i < count; i++)
            {
                // Ids are the team name plus an index, such as green0, green1 and purple0, so they
                // never clash across teams.
                var player = new Player(team.Name + i);
                _hood.AddPlayer(player);
                player.JoinTeam(team);
            }
        }

        // Starts the next round and sets up its structures as RoundCtrl and TeamStructureCtrl do
        private static Round StartRound(Game game, int charactersPerTeam)
        {
            game.StartNextRound();
            Round round = game.CurrentRound;
            foreach (Team team in round.Teams)
            {
                // Each team's structure gets new characters, named by team name plus index, each
                // with its own Babzooka.
                team.Structure.Characters = Enumerable.Range(0, charactersPerTeam)
                    .Select(i => new Character(team.Name + i, new Weapon("Babzooka", "")))
                    .ToList();
            }
            round.CentralStructure = new NeutralStructure();
            return round;
        }

        private static Bullet NewBullet(float maxBounces)
        {
            // Only maxBounces varies; every other bullet value is the same in all tests.
            return new Bullet(1f, maxBounces, 0f, 0.5f, 0.4f, 10f, 1f, 10);
        }

        private static Powerup NewPowerup(string identifier, bool canStack)
        {
            // Every powerup made here is Defensive, lasts 3 turns, and passes its identifier as
            // both the first and the last argument.
            return new Powerup(identifier, false, 3, PowerupType.Defensive, canStack, identifier);
        }
    }
}
