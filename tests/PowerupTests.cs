/*
 * Plays whole rounds against each central powerup structure to check what each powerup does and
 * how long it lasts. Each test starts a game with the named central structure and waits for the
 * first turn. It then drives bullets by hand: moving them, reporting collisions or trigger exits
 * through Engine, stopping bodies with Rest, and sending them out of the game zone with FlyOff to
 * end a turn. The 1.2 s waits after each shot let the next turn begin, so counting shots counts
 * turns, and with teams alternating, every second shot is the same team's.
 */
using System;
using System.Linq;
using TheNeighbourhood.GameLogic;
using TheNeighbourhood.GameModel;
using UnityEngine;
using Xunit;
using static Tests.Fixture;
using Object = UnityEngine.Object;

namespace Tests
{
    public class PowerupTests
    {
        [Fact]
        public void TheCurrentBulletHittingTheShieldPowerupShieldsItsTeamForTwoEnemyTurns()
        {
            // Shield names the central structure, and the 2.1 s wait lets the first turn begin.
            StartGame("Shield");
            Program.Wait(2.1f);
            Collider2D powerup = Object.FindObjectOfType<BasePowerupCtrl>().GetComponent<Collider2D>();
            // A bullet of the first turn comes to rest on the roof, and rolls onto the powerup in the next turn
            BulletCtrl old = Fire();
            old.transform.position = new Vector3(1.5f, 1f, 0);
            // The roof hit and Rest settle the first bullet, and the wait passes the turn to the
            // other team.
            Engine.Collide(Roof(), old.GetComponent<Collider2D>());
            Rest();
            Program.Wait(1.2f);
            // A bullet from an earlier turn touching the powerup activates nothing.
            Engine.Collide(old.GetComponent<Collider2D>(), powerup);
            Assert.Empty(RoundCtrl.Model.Teams.SelectMany(t => t.Powerups));

            Team team = RoundCtrl.Model.CurrentTeam;
            BulletCtrl bullet = Fire();
            // The current turn's bullet gives the shield to the current team.
            Engine.Collide(bullet.GetComponent<Collider2D>(), powerup);

            Powerup shield = team.Powerups.Single();
            Transform[] points = TeamCtrlOf(team).StructureCtrl.GetComponentInChildren<ShieldConfigurator>().Shields;
            ShieldCtrl[] shields = Object.FindObjectsOfType<ShieldCtrl>();
            // Each shield is placed under one of that team's ShieldConfigurator points.
            Assert.Equal(PowerupsMeta.AmountOfShield, shields.Length);
            Assert.All(shields, s => Assert.Contains(s.transform.parent, points));

            // Its duration runs out on the enemy's turns only
            FlyOff(bullet);
            // After the activating shot, the enemy's turn brings the duration to 1, and the team's
            // own turn keeps it at 1. The next enemy turn brings it to 0, and the own turn keeps
            // 0. The enemy turn after that removes the powerup and its shields.
            foreach (int duration in new[] { 1, 1, 0, 0 })
            {
                Program.Wait(1.2f);
                Assert.Equal(duration, shield.Duration);
                Assert.Equal(PowerupsMeta.AmountOfShield, Object.FindObjectsOfType<ShieldCtrl>().Length);
                FlyOff(Fire());
            }
            Program.Wait(1.2f);
            Assert.NotSame(team, RoundCtrl.Model.CurrentTeam);
            Assert.Empty(team.Powerups);
            Assert.Empty(Object.FindObjectsOfType<ShieldCtrl>());
        }

        [Fact]
        public void AnExplosionReachingTheWeaponBoostBoostsTheTeamsWeaponOnItsOwnTurn()
        {
            StartGame("Boost");
            Program.Wait(2.1f);
            Team team = RoundCtrl.Model.CurrentTeam;
            BulletCtrl bullet = Fire();
            // It lands on the roof beside the powerup, bounces and explodes (the roof's side first: Destroy is immediate here)
            foreach (float x in new[] { 2.5f, 1.5f })
            {
                bullet.transform.position = new Vector3(x, 1f, 0);
                Engine.Collide(Roof(), bullet.GetComponent<Collider2D>());
                Program.Wait(0.05f);
            }
            // The boost is given to the team at once, with the identifier boost.
            Assert.Equal("boost", team.Powerups.Single().Identifier);
            Rest();

            Program.Wait(1.2f);
            // On the enemy's turn its weapon is not boosted.
            Assert.False(RoundCtrl.CurrentPlayerCtrl.CharacterCtrl.Model.Weapon.Boosted);
            FlyOff(Fire());
            Program.Wait(1.2f);
            Assert.Same(team, RoundCtrl.Model.CurrentTeam);
            Weapon weapon = RoundCtrl.CurrentPlayerCtrl.CharacterCtrl.Model.Weapon;
            // On the team's own next turn, its weapon and the bullet it fires are boosted.
            Assert.True(weapon.Boosted);
            bullet = Fire();
            Assert.True(bullet.Model.Boosted);

            FlyOff(bullet);
            Program.Wait(1.2f);
            FlyOff(Fire());
            Program.Wait(1.2f);
            Assert.Same(team, RoundCtrl.Model.CurrentTeam);
            // After that one boosted turn, the team's next turn has no boost and the powerup is
            // gone.
            Assert.False(weapon.Boosted);
            Assert.Empty(team.Powerups);
        }

        [Fact]
        public void TheTrampolinePowerupRunsATrampolineAlongItsTeamsStructureForOneEnemyTurn()
        {
            StartGame("Trampoline");
            Program.Wait(2.1f);
            Team team = RoundCtrl.Model.CurrentTeam;
            BulletCtrl bullet = Fire();
            Engine.Collide(bullet.GetComponent<Collider2D>(), Object.FindObjectOfType<BasePowerupCtrl>().GetComponent<Collider2D>());

            TrampolineCtrl trampoline = Object.FindObjectOfType<TrampolineCtrl>();
            Transform[] points = TeamCtrlOf(team).StructureCtrl.GetComponentInChildren<TrampolineConfigurator>().Points;
            // The trampoline starts on the structure's first point and, one turn later, is nearer
            // the second point.
            Assert.Equal(points[0].position, trampoline.transform.position);
            FlyOff(bullet);
            Program.Wait(1.2f);
            Assert.True(Vector3.Distance(trampoline.transform.position, points[1].position) < Vector3.Distance(points[0].position, points[1].position));

            for (int turn = 0; turn < 2; turn++) // the enemy's turn, then its own
            {
                Assert.NotNull(trampoline);
                FlyOff(Fire());
                Program.Wait(1.2f);
            }
            // The trampoline is gone once the enemy's turn and the team's own turn have passed.
            Assert.NotSame(team, RoundCtrl.Model.CurrentTeam);
            Assert.Null(Object.FindObjectOfType<TrampolineCtrl>());
            Assert.Empty(team.Powerups);
        }

        [Fact]
        public void TheRainOfBombsDropsRocketsAndHoldsTheTurnUntilItEnds()
        {
            StartGame("Rain");
            Program.Wait(2.1f);
            Player player = RoundCtrl.Model.CurrentPlayer;
            BulletCtrl bullet = Fire();
            Engine.Collide(bullet.GetComponent<Collider2D>(), Object.FindObjectOfType<BasePowerupCtrl>().GetComponent<Collider2D>());
            // The rain powerup blocks the end of the turn.
            Assert.True(player.Team.Powerups.Single().BlockTurnEnd);
            FlyOff(bullet);

            Program.Wait(2f);
            // Two seconds later the rockets are launched high up, at y 60 or more, and falling,
            // while the same player keeps the turn.
            BulletCtrl[] rockets = Object.FindObjectsOfType<BulletCtrl>().Where(b => b.Model.State == BulletState.Launched).ToArray();
            Assert.Equal(PowerupsMeta.RainOfBombsAmount, rockets.Length);
            Assert.All(rockets, r => Assert.True(r.transform.position.y >= 60 && r.Body.velocity.y < 0));
            Assert.Same(player, RoundCtrl.Model.CurrentPlayer);

            // By now the rain is over: the powerup is gone and the turn has passed.
            Program.Wait(3.2f);
            Assert.Empty(player.Team.Powerups);
            Assert.NotSame(player, RoundCtrl.Model.CurrentPlayer);
        }

        [Fact]
        public void TheBigBangCountsTurnsDownThenExplodesAndTheTurnWaitsForIt()
        {
            StartGame("The Big Bang");
            Program.Wait(2.1f);
            TheBigBangStructureCtrl bigBang = Object.FindObjectOfType<TheBigBangStructureCtrl>();
            TheBigBangStructure model = (TheBigBangStructure)RoundCtrl.Model.CentralStructure;
            // The Big Bang explodes after one turn.
            Assert.Equal(1, model.TurnsBeforeExplosion);
            Player first = RoundCtrl.Model.CurrentPlayer;
            int specialEvents = 0;
            EventHandler seen = (sender, e) => specialEvents++;
            // Special events are counted only while the first shot plays out.
            RoundCtrl.SpecialEventStarted += seen;

            FlyOff(Fire());
            Program.Wait(1.1f);
            RoundCtrl.SpecialEventStarted -= seen;
            Assert.Equal(0, model.TurnsBeforeExplosion);
            // After that turn the count is 0, the Boom animation flag is set, one special event
            // has started and the vehicle has appeared.
            Assert.True(bigBang.GetComponentInChildren<Animator>().GetBool("Boom"));
            Assert.Equal(1, specialEvents);
            Assert.NotNull(Object.FindObjectOfType<TheBigBangVehicle>());

            Program.Wait(2.2f);
            Assert.Null(Object.FindObjectOfType<TheBigBangVehicle>());
            // Every central material, inactive children included, is destroyed, and so is at least
            // one material of a team structure.
            Assert.All(bigBang.GetComponentsInChildren<StructureMaterialCtrl>(true), m => Assert.Equal(StructureMaterialState.Destroyed, m.Model.State));
            Assert.Contains(Object.FindObjectsOfType<TeamStructureCtrl>().SelectMany(s => s.GetComponentsInChildren<StructureMaterialCtrl>()),
                m => m.Model.State == StructureMaterialState.Destroyed);
            Program.Wait(2.6f);
            // The turn is held through the explosion: it is still the first player's 5.9 s after
            // the shot and has passed by 6.4 s.
            Assert.Same(first, RoundCtrl.Model.CurrentPlayer);
            Program.Wait(0.5f);
            Assert.NotSame(first, RoundCtrl.Model.CurrentPlayer);
        }

        /// <summary>
        /// The bullet flies far off, out of the game zone
        /// </summary>
        static void FlyOff(BulletCtrl bullet)
        {
            // Leaving the trigger of a Boundary-tagged object puts the bullet out of the game
            // zone, after which the tests see the turn pass.
            GameObject boundary = new GameObject("Boundary") { tag = "Boundary" };
            boundary.transform.position = new Vector3(0, -500, 0);
            bullet.transform.position = new Vector3(0, -400, 0);
            Engine.TriggerExit(bullet.GetComponent<Collider2D>(), boundary.AddComponent<BoxCollider2D>());
        }

        /// <summary>
        /// What was pushed or thrown comes to rest
        /// </summary>
        static void Rest()
        {
            // This stops every body in the scene, not only bullets.
            foreach (Rigidbody2D body in Object.FindObjectsOfType<Rigidbody2D>())
            {
                body.velocity = Vector2.zero;
                body.angularVelocity = 0;
            }
        }

        static Collider2D Roof()
        {
            // The first collider under the central structure is used as its roof.
            return Object.FindObjectOfType<NeutralStructureCtrl>().GetComponentInChildren<Collider2D>();
        }

        static TeamCtrl TeamCtrlOf(Team team)
        {
            return TheNeighbourhoodCtrl.FindSingleControllerOf<Team, TeamCtrl>(team);
        }
    }
}
