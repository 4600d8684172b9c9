/*
 * Drives the game through xUnit facts on aiming, firing, bouncing, exploding, structure damage and
 * bab deaths. Each fact calls StartGame, sometimes with a level name or a setup action, and waits
 * 2.1 seconds of program time. It then sends JSON or presses for the current player by id, moves
 * objects by hand, reports collisions or trigger events to Engine, and steps frames with
 * Engine.Frame. Bounce, ExplodeByThePowerup, Floors and Hit build those physics events, and
 * Splitting builds a prefab for one fact. Assertions read model states, components, audio sources
 * and the messages recorded per player.
 */
using System.Linq;
using SVGImporter;
using TheNeighbourhood.GameLogic;
using TheNeighbourhood.GameModel;
using UnityEngine;
using Xunit;
using static Tests.Fixture;

namespace Tests
{
    public class ShotTests
    {
        /// <summary>
        /// Launcher input for a touch at 45 degrees and distance 100; the first fact expects it to
        /// put both the bab and its weapon into Aim.
        /// </summary>
        const string AimAt45 = "{\"launcher\":{\"touch\":true,\"degree\":45,\"distance\":100}}";

        /// <summary>
        /// Model ids are strings but Press and Got take an int, so the id is parsed here; a
        /// non-numeric id would throw.
        /// </summary>
        static int Id(PlayerCtrl player) { return int.Parse(player.Model.Id); }

        /// <summary>
        /// A command is one line: the player's id, a space, then the JSON.
        /// </summary>
        static void Send(PlayerCtrl player, string json) { Program.Feed(player.Model.Id + " " + json); }

        // Physics' part: the bullet lands at `at` on `on` twice, moving in between
        static void Bounce(BulletCtrl bullet, Collider2D on, Vector3 at)
        {
            // The same bullet collider is reported twice, first 0.2 units above `at`, then at `at`
            // after one frame; the stone fact expects this pair to leave Bounces at 2.
            Collider2D collider = bullet.GetComponent<Collider2D>();
            bullet.transform.position = at + Vector3.up * 0.2f;
            Engine.Collide(on, collider);
            Engine.Frame(Program.FrameTime);
            bullet.transform.position = at;
            Engine.Collide(on, collider);
        }

        // The stone explodes on the neutral roof, by the powerup
        static void ExplodeByThePowerup(BulletCtrl stone)
        {
            // The landing point is 1.5 units right of and 2 units below the first powerup found.
            Vector3 powerup = Object.FindObjectOfType<BasePowerupCtrl>().transform.position;
            // The roof is the first material of the first neutral structure that Unity returns.
            Collider2D roof = Object.FindObjectOfType<NeutralStructureCtrl>().GetComponentInChildren<StructureMaterialCtrl>().GetComponent<Collider2D>();
            Bounce(stone, roof, powerup + new Vector3(1.5f, -2f, 0));
        }

        static StructureMaterialCtrl[] Floors()
        {
            // Sorting by x puts the leftmost material at index 0, so floors[1] has floors[0] on
            // its left and floors[2] on its right; the facts need at least three.
            return Object.FindObjectsOfType<TeamStructureCtrl>()[0].GetComponentsInChildren<StructureMaterialCtrl>()
                .OrderBy(f => f.transform.position.x).ToArray();
        }

        [Fact]
        public void ThePhoneAimsCancelsFiresAndTriggers()
        {
            StartGame();
            // A one-second clip is set on the bullet scene's trigger sound so the asserts below
            // can find its AudioSource by reference.
            AudioClip triggerClip = new AudioClip { length = 1 };
            Program.Set(Scenes.Bullet, "_triggerClip", new SoundConfiguration { clip = triggerClip });
            Program.Wait(2.1f);
            PlayerCtrl player = RoundCtrl.CurrentPlayerCtrl;
            CharacterCtrl bab = player.CharacterCtrl;

            Send(player, AimAt45);
            Assert.Equal(CharacterState.Aim, bab.Model.State);
            Assert.Equal(WeaponState.Aim, bab.WeaponCtrl.Model.State);

            Send(player, "{\"launcher\":{\"cancelled\":true}}");
            Assert.Equal(CharacterState.IdleOnTurn, bab.Model.State);
            Assert.Equal(WeaponState.Standby, bab.WeaponCtrl.Model.State);
            // With the aim cancelled, no bullet is in flight, so this trigger press must not play
            // the clip.
            Press(Id(player), "buttontrigger");
            Assert.DoesNotContain(Object.FindObjectsOfType<AudioSource>(), s => s.clip == triggerClip);

            // Forget runs before firing; the view check below needs exactly one view message for
            // this player.
            Forget();
            BulletCtrl bullet = Fire();
            Assert.Equal(WeaponState.Fire, bab.WeaponCtrl.Model.State);
            // A fired bullet is detached from the weapon, dynamic and already moving.
            Assert.Null(bullet.transform.parent);
            Assert.False(bullet.Body.isKinematic);
            Assert.NotEqual(Vector2.zero, bullet.Body.velocity);
            Assert.Equal("enemyturn", (string)Got(Id(player), "view").Single()["view"]);

            Press(Id(player), "buttontrigger");
            Assert.Contains(Object.FindObjectsOfType<AudioSource>(), s => s.clip == triggerClip && s.isPlaying);
        }

        [Fact]
        public void OnlyThePlayerOfATeamsLastBabSuicidesWithTheSuicideCannon()
        {
            StartGame();
            Program.Wait(2.1f);
            PlayerCtrl player = RoundCtrl.CurrentPlayerCtrl;
            CharacterCtrl bab = player.CharacterCtrl;
            // While the bab's teammates still stand, the player is told it can't suicide, and the
            // press below changes nothing.
            Assert.False((bool)Got(Id(player), "suicide").Last()["can"]);
            Press(Id(player), "buttonsuicide");
            Assert.Equal(CharacterState.IdleOnTurn, bab.Model.State);
            Assert.IsNotType<SuicideCannonCtrl>(bab.WeaponCtrl);

            // Every other bab of the team is turned 90 degrees; after 0.1 seconds the flag sent to
            // the player turns true.
            foreach (CharacterCtrl mate in bab.GetComponentInParent<TeamStructureCtrl>().GetComponentsInChildren<CharacterCtrl>().Where(c => c != bab))
                mate.transform.rotation = Quaternion.Euler(0, 0, 90); // knocked over
            Program.Wait(0.1f);
            Assert.True((bool)Got(Id(player), "suicide").Last()["can"]);

            Press(Id(player), "buttonsuicide");
            Assert.Equal(CharacterState.Suicide, bab.Model.State);
            Assert.IsType<SuicideCannonCtrl>(bab.WeaponCtrl);
            Assert.True(bab.WeaponCtrl.gameObject.activeInHierarchy);
            // The cannon's model must be the very instance held as the bab's weapon.
            Assert.Same(bab.WeaponCtrl.Model, bab.Model.Weapon);
            // Once switched to the cannon, the suicide option is reported as unavailable again.
            Assert.False((bool)Got(Id(player), "suicide").Last()["can"]);
            Assert.IsType<SuicideCannonBulletCtrl>(Fire());
        }

        [Fact]
        public void PastItsBouncesAStoneExplodesDamagingWhatIsNearerMore()
        {
            StartGame("Rain");
            Program.Wait(2.1f);
            BulletCtrl stone = Fire();
            Bullet model = stone.Model;
            ExplodeByThePowerup(stone);
            // Two bounces from Bounce are enough to destroy the stone on the roof next to the
            // powerup.
            Assert.Equal(2, model.Bounces);
            Assert.Equal(BulletState.Destroyed, model.State);
            Assert.True(stone == null);
            // The stone's explosion by the powerup gives the current team its rainofbombs
            // identifier.
            Assert.Contains(RoundCtrl.CurrentTeamCtrl.Model.Powerups, p => p.Identifier == "rainofbombs");

            Program.Wait(1.1f);
            // The stone is destroyed, so 1.1 seconds later every BulletCtrl found is a falling
            // rocket.
            BulletCtrl[] rockets = Object.FindObjectsOfType<BulletCtrl>();
            Assert.Equal(PowerupsMeta.RainOfBombsAmount, rockets.Length);
            StructureMaterialCtrl[] floors = Floors();
            // The blast point is 1 unit right of and 1.5 units above the middle floor.
            Vector3 at = floors[1].transform.position + new Vector3(1, 1.5f, 0);
            // Placed 6.2 units above the blast point, this rocket is meant to be caught only at
            // the blast's edge.
            rockets[1].transform.position = at + new Vector3(0, 6.2f, 0); // falling by the blast's edge
            Engine.Frame(Program.FrameTime);

            Bounce(rockets[0], floors[1].GetComponent<Collider2D>(), at);
            Assert.True(rockets[0] == null);
            // A value from 1 to 9 means the rocket was hurt but not destroyed.
            Assert.InRange(rockets[1].Model.HitPoints, 1, 9);
            // The nearer floor loses more points than floors[2], and floors[2] still loses some.
            Assert.True(floors[1].Model.HitPoints < floors[2].Model.HitPoints);
            Assert.True(floors[2].Model.HitPoints < 100);
            Assert.Equal(StructureMaterialState.Damaged, floors[1].Model.State);
            Assert.Equal("wood-damaged", floors[1].GetComponent<SVGRenderer>().vectorGraphics.name);
        }

        [Fact]
        public void ACollectedBoostBoostsTheTeamsNextStone()
        {
            StartGame("Boost");
            Program.Wait(2.1f);
            PlayerCtrl player = RoundCtrl.CurrentPlayerCtrl;
            ExplodeByThePowerup(Fire());
            // Every body is stopped so the turn can end; the next current player must differ from
            // the shooter.
            foreach (Rigidbody2D body in Object.FindObjectsOfType<Rigidbody2D>())
                body.velocity = Vector2.zero; // all comes to rest
            Program.Wait(1.2f);
            Assert.NotSame(player, RoundCtrl.CurrentPlayerCtrl);
            // After a further full turn time the turn is back with the same player.
            Program.Wait(TNBH.MaxTurnTime);
            Assert.Same(player, RoundCtrl.CurrentPlayerCtrl);

            WeaponCtrl weapon = player.CharacterCtrl.WeaponCtrl;
            Assert.True(weapon.Model.Boosted);
            // Exactly one particle system plays while the weapon is boosted, and none once the
            // boosted stone has left it.
            Assert.Single(Object.FindObjectsOfType<ParticleSystem>(), p => p.isPlaying);
            BulletCtrl stone = Fire();
            Assert.True(stone.Model.Boosted);
            // A boosted stone starts with 40 hit points and a mass of 6.5.
            Assert.Equal(40, stone.Model.HitPoints);
            Assert.Equal(6.5f, stone.Body.mass);
            Assert.NotNull(stone.transform.Find("Boost(Clone)"));
            Assert.DoesNotContain(Object.FindObjectsOfType<ParticleSystem>(), p => p.isPlaying);
        }

        [Fact]
        public void AFastObjectDamagesThenDestroysAMaterial()
        {
            StartGame();
            Program.Wait(2.1f);
            StructureMaterialCtrl[] floors = Floors();
            StructureMaterialCtrl floor = floors[1];
            Collider2D collider = floor.GetComponent<Collider2D>();

            // floors[2] lies to the right, so negative speeds move it left into floors[1]; at
            // speed 1 the floor keeps its 100 points.
            Hit(collider, floors[2], -1);
            Assert.Equal(100, floor.Model.HitPoints);

            // At speed 50, 50 of the 100 points go, which turns the material Damaged and swaps in
            // the damaged wood graphic.
            Hit(collider, floors[2], -50);
            Assert.Equal(50, floor.Model.HitPoints);
            Assert.Equal(StructureMaterialState.Damaged, floor.Model.State);
            Assert.Equal("wood-damaged", floor.GetComponent<SVGRenderer>().vectorGraphics.name);

            // floors[0] comes from the left at 50, taking the remaining 50; a destroyed material
            // loses its body, collider and renderer.
            Hit(collider, floors[0], 50);
            Assert.Equal(StructureMaterialState.Destroyed, floor.Model.State);
            Assert.Null(floor.GetComponent<Rigidbody2D>());
            Assert.Null(floor.GetComponent<Collider2D>());
            Assert.Null(floor.GetComponent<SVGRenderer>());
        }

        // Physics' part: a neighbouring floor moves at that speed into the collider (which is told last:
        // the stand-in destroys at once, so a side destroyed first would leave the other's collision empty)
        static void Hit(Collider2D collider, StructureMaterialCtrl by, float speed)
        {
            by.GetComponent<Rigidbody2D>().velocity = new Vector2(speed, 0);
            // One frame runs first so the velocity just set has been applied when the collision is
            // reported.
            Engine.Frame(Program.FrameTime);
            Engine.Collide(by.GetComponent<Collider2D>(), collider);
        }

        [Fact]
        public void ABabDiesTiltedOffItsPlatformOutOfTheZoneOrHitHard()
        {
            StartGame();
            Program.Wait(2.1f);
            CharacterCtrl current = RoundCtrl.CurrentPlayerCtrl.CharacterCtrl;
            // Up to two babs are taken from each team structure other than the current bab, so
            // babs[0] and babs[1] come from the first structure and babs[2] and babs[3] from the
            // second.
            CharacterCtrl[] babs = Object.FindObjectsOfType<TeamStructureCtrl>()
                .SelectMany(s => s.GetComponentsInChildren<CharacterCtrl>().Where(c => c != current).Take(2)).ToArray();

            // A 15 degree tilt is survived, while -25 degrees kills the bab.
            babs[0].transform.rotation = Quaternion.Euler(0, 0, 15);
            Engine.Frame(Program.FrameTime);
            Assert.NotEqual(CharacterState.Dead, babs[0].Model.State);
            babs[0].transform.rotation = Quaternion.Euler(0, 0, -25);
            Engine.Frame(Program.FrameTime);
            Assert.Equal(CharacterState.Dead, babs[0].Model.State);

            // The platform is the collider on the bab's grandparent, one material of its
            // structure.
            Collider2D platform = babs[1].transform.parent.parent.GetComponent<Collider2D>();
            Collider2D otherFloor = platform.transform.parent.GetComponentsInChildren<StructureMaterialCtrl>().First(f => f.transform != platform.transform).GetComponent<Collider2D>();
            // Leaving a different floor while still on the platform is survived; leaving the
            // platform itself kills the bab and strips its collider.
            Engine.TriggerEnter(babs[1].GetComponent<Collider2D>(), platform);
            Engine.TriggerExit(babs[1].GetComponent<Collider2D>(), otherFloor);
            Assert.NotEqual(CharacterState.Dead, babs[1].Model.State);
            Engine.TriggerExit(babs[1].GetComponent<Collider2D>(), platform);
            Assert.Equal(CharacterState.Dead, babs[1].Model.State);
            Assert.Null(babs[1].GetComponent<Collider2D>());

            // A new object tagged Boundary serves as the game zone, and leaving it kills.
            Collider2D zone = new GameObject("Game zone") { tag = "Boundary" }.AddComponent<BoxCollider2D>();
            Engine.TriggerExit(babs[2].GetComponent<Collider2D>(), zone);
            Assert.Equal(CharacterState.Dead, babs[2].Model.State);

            Collider2D ground = babs[3].transform.parent.parent.GetComponent<Collider2D>();
            // The third argument is passed to Collide; at 3 the bab lives, at 3.5 it dies.
            Engine.Collide(ground, babs[3].GetComponent<Collider2D>(), new Vector2(0, 3));
            Assert.NotEqual(CharacterState.Dead, babs[3].Model.State);
            Engine.Collide(ground, babs[3].GetComponent<Collider2D>(), new Vector2(0, 3.5f));
            Assert.Equal(CharacterState.Dead, babs[3].Model.State);
        }

        [Fact]
        public void ASplittingBulletLandsOnceEachOfItsRocketsHasLanded()
        {
            // Two counts check that the split count comes from the prefab's _amountOfMiniRockets
            // field.
            foreach (int rockets in new[] { 2, 5 })
            {
                // The setup action swaps the bab's weapon prefab for one firing the splitting
                // bullet built below.
                StartGame(() => Program.Set(Scenes.Bab, "_weaponPrefab", Scenes.Weapon<WeaponCtrl>(Splitting(rockets))));
                Program.Wait(2.1f);
                PlayerCtrl player = RoundCtrl.CurrentPlayerCtrl;
                BulletCtrl bullet = Fire();
                // Pressing trigger in flight splits the bullet; the rockets are every other
                // BulletCtrl.
                Press(Id(player), "buttontrigger");
                BulletCtrl[] miniRockets = Object.FindObjectsOfType<BulletCtrl>().Where(b => b != bullet).ToArray();
                Assert.Equal(rockets, miniRockets.Length);

                // With all but one rocket landed the parent stays Launched; landing the last one
                // lands it.
                foreach (BulletCtrl rocket in miniRockets.Skip(1))
                    rocket.Model.Land();
                Assert.Equal(BulletState.Launched, bullet.Model.State);
                miniRockets[0].Model.Land();
                Assert.Equal(BulletState.Landed, bullet.Model.State);
            }
        }

        static SplittableBulletCtrl Splitting(int rockets)
        {
            // The mini rocket prefab is the scene bullet, launched with force 20; the splitting
            // bullet has 10 hit points.
            SplittableBulletCtrl bullet = Scenes.Prefab<SplittableBulletCtrl>("Splitting", ("_miniRocket", Scenes.Bullet.gameObject),
                ("_miniRocketForce", 20f), ("_amountOfMiniRockets", rockets), ("_hitPoints", 10), ("_material", new PhysicsMaterial2D()),
                ("_triggerClip", new SoundConfiguration()), ("_explosionParticles", Scenes.Node("Explosion", null)));
            // Status node, Bullet tag, body and a 0.5 radius circle collider are attached after
            // the prefab is built.
            Program.Set(bullet, "_status", Scenes.Node("Status", bullet.gameObject));
            bullet.tag = "Bullet";
            Program.Set(bullet, "_body", bullet.gameObject.AddComponent<Rigidbody2D>());
            bullet.gameObject.AddComponent<CircleCollider2D>().radius = 0.5f;
            return bullet;
        }
    }
}
