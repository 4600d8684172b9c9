/*
 * Builds in code the prefabs, ScriptableObject assets and scene objects that the game looks up,
 * setting their private serialized fields by name through Program.Set. Install registers the
 * assets under Resources paths in an order that matters: the wood graphic comes before any wood
 * part, the Bullet before the weapons that hold it, and Bab before the team structures whose spawn
 * points offer it. Install also hooks sceneLoaded so that each load of Creation or Main builds
 * that scene's objects afresh. Prefab, and Node without a parent, make objects marked as assets
 * through Engine.MakeAsset, while Scene makes plain objects in the loaded scene.
 */
using NDream.AirConsole;
using SVGImporter;
using TheNeighbourhood.GameLogic;
using TheNeighbourhood.GameView;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Tests
{
    /// <summary>
    /// What the editor's files hold: the prefabs and assets that the game loads, and the Creation and Main scenes,
    /// built as the editor would with their serialized fields set
    /// </summary>
    public static class Scenes
    {
        /// <summary>
        /// Set by Install and public so tests can reach the stone bullet and the "bab" character
        /// prefab.
        /// </summary>
        public static BulletCtrl Bullet;
        public static CharacterCtrl Bab;

        /// <summary>
        /// Registers the assets with Resources and builds each scene's content as it loads
        /// </summary>
        public static void Install(string[] neutralStructures)
        {
            // One physics material shared by both bullet prefabs.
            PhysicsMaterial2D bouncy = new PhysicsMaterial2D();
            // Two material kinds: wood with 100 hit points and flowers with 10, both of mass 1.
            Register("MaterialsProperties", Asset<MaterialsProperties>(("_properties", new[] {
                Material(MaterialType.Wood, 100), Material(MaterialType.Flowers, 10) })));
            // The wood graphic is registered before any Wood call, because Wood loads it back with
            // Resources.Load("wood").
            Register("wood", new SVGAsset { name = "wood" });
            Register("wood-damaged", new SVGAsset { name = "wood-damaged" });

            // The stone bullet is built first because every character weapon and the Rain powerup
            // hold a reference to it.
            Bullet = Prefab<StoneBulletCtrl>("Stone", ("_maxBounces", 1f), ("_explode", true), ("_explosionRadius", 6f),
                ("_maxExplosionForce", 3000f), ("_hitPoints", 10), ("_material", bouncy), ("_bounceClip", new SoundConfiguration()),
                ("_triggerClip", new SoundConfiguration()), ("_boostedParticles", Node("Boost", null)), ("_explosionParticles", Node("Explosion", null)));
            Bullet.tag = "Bullet";
            // The Rigidbody2D is added to the object and also stored in the private _body field.
            Program.Set(Bullet, "_body", Bullet.gameObject.AddComponent<Rigidbody2D>());
            Bullet.gameObject.AddComponent<CircleCollider2D>().radius = 0.5f;
            // The suicide bullet is given to the suicide weapon configured in TNBH below.
            SuicideCannonBulletCtrl suicideBullet = Prefab<SuicideCannonBulletCtrl>("Suicide bullet", ("_explode", true),
                ("_explosionRadius", 6f), ("_maxExplosionForce", 3000f), ("_hitPoints", 10), ("_material", bouncy),
                ("_availableSkins", new SuicideBulletSkin[0]), ("_explosionParticles", Node("Explosion", null)));
            suicideBullet.tag = "Bullet";
            Program.Set(suicideBullet, "_body", suicideBullet.gameObject.AddComponent<Rigidbody2D>());

            // Bab must exist before TeamStructure runs, since every floor spawn offers only Bab;
            // "tom" becomes the fallback bab and the only one unlocked at progression level 1.
            Bab = Character("bab");
            CharacterCtrl tom = Character("tom");

            GameObject weaponName = Node("Weapon name", null);
            Node("Suicide container", weaponName);
            Part<Text>(Node("Name container", weaponName));
            // Game settings: Villa is the premium structure, "bab" is excluded from latency mode,
            // and a single progression level 1 unlocks "tom" with the message "Aim".
            Register("TNBH", Asset<TNBH>(("_premiumStructures", new[] { "Villa" }), ("_weaponName", weaponName.transform),
                ("_suicideWeapon", Weapon<SuicideCannonCtrl>(suicideBullet)), ("_fallbackBab", tom), ("_excludedBabsFromLatencyMode", new[] { "bab" }),
                ("_progression", new[] { new TNBH.ProgressionCombination { progressionLevel = 1, availableBabs = { "tom" }, message = "Aim" } }),
                ("_fingerLine", Node("Finger line", null).transform), ("_fingerCircle", Node("Finger circle", null).transform),
                ("_fingerStart", Node("Finger start", null).transform)));

            // The powerup base gets three children; the cast to object lets the conditional store
            // a Transform for _anchor and a GameObject for _dangerous and _normal.
            BasePowerupCtrl powerupBase = Prefab<BasePowerupCtrl>("Powerup", ("_particles", Node("Particles", null)));
            foreach (string part in new[] { "_anchor", "_dangerous", "_normal" })
                Program.Set(powerupBase, part, part == "_anchor" ? (object)Node(part, powerupBase.gameObject).transform : Node(part, powerupBase.gameObject));
            Program.Set(powerupBase, "_status", Part<Text>(powerupBase));
            Program.Set(powerupBase, "_animator", Part<Animator>(powerupBase));
            powerupBase.gameObject.AddComponent<Rigidbody2D>();
            powerupBase.gameObject.AddComponent<CircleCollider2D>().radius = 1f;
            // Shields come two at a time, and a rain of bombs drops three bombs over 0.5 to 1
            // seconds.
            Register("Powerups", Asset<PowerupsMeta>(("_amountOfShields", 2), ("_rainOfBombsMinDuration", 0.5f),
                ("_rainOfBombsMaxDuration", 1f), ("_rainOfBombsAmount", 3), ("_basePrefab", powerupBase)));

            // Both team structures share one layout and differ only in name.
            foreach (string name in new[] { "House", "Villa" })
                Register("Structures/" + name, TeamStructure(name));
            // Neutral names come from the caller: "The Big Bang" gets its own structure, and each
            // other name gets a wood roof with a powerup chosen by that name.
            foreach (string name in neutralStructures)
                Register("Structures/" + name, name == "The Big Bang" ? BigBang() : Neutral(name));

            // The handler runs on every load, so each visit to Creation or Main builds a new set
            // of objects.
            SceneManager.sceneLoaded += (scene, mode) =>
            {
                if (scene.name == "Creation") BuildCreation();
                if (scene.name == "Main") BuildMain();
            };
        }

        /// <summary>
        /// Builds a character prefab with its own sounds prefab and a weapon that fires Bullet, and
        /// registers it under "Characters/" plus its name.
        /// </summary>
        static CharacterCtrl Character(string name)
        {
            CharacterSounds sounds = Prefab<CharacterSounds>("Sounds");
            Program.Set(sounds, "_die", Part<AudioSource>(sounds));
            CharacterCtrl character = Prefab<CharacterCtrl>(name, ("_name", name), ("_weaponPrefab", Weapon<WeaponCtrl>(Bullet)), ("_soundsPrefab", sounds));
            Program.Set(character, "_animator", Part<Animator>(character));
            Program.Set(character, "_weaponContainer", Node("Weapon", character.gameObject).transform);
            character.gameObject.AddComponent<Rigidbody2D>();
            character.gameObject.AddComponent<BoxCollider2D>();
            Register("Characters/" + name, character);
            return character;
        }

        /// <summary>
        /// Entries have mass 1 and no destroy clips; only the type and hit points vary.
        /// </summary>
        public static MaterialsProperties.MaterialMeta Material(MaterialType type, int hitPoints)
        {
            return new MaterialsProperties.MaterialMeta { Type = type, Mass = 1, HitPoints = hitPoints, DestroyClips = new AudioClip[0] };
        }

        /// <summary>
        /// Four wood floors sit at x = -6, -2, 2 and 6. Each is 4 wide, so they touch edge to edge
        /// from -8 to 8, matching the 16-unit width of each team spawn in BuildMain. A character
        /// spawn sits 1.5 above each floor; three shield points and a trampoline whose B point is
        /// 10 above A complete the structure.
        /// </summary>
        static TeamStructureCtrl TeamStructure(string name)
        {
            TeamStructureCtrl structure = Prefab<TeamStructureCtrl>(name);
            for (int i = 0; i < 4; i++)
            {
                GameObject floor = Node("Floor", structure.gameObject);
                floor.transform.localPosition = new Vector3(i * 4 - 6, 0, 0);
                Wood(floor);
                CharacterSpawnPoint spawn = Node("Spawn", floor).AddComponent<CharacterSpawnPoint>();
                spawn.transform.localPosition = new Vector3(0, 1.5f, 0);
                spawn._availableCharacters = new[] { Bab };
            }
            GameObject shields = Node("Shields", structure.gameObject);
            shields.AddComponent<ShieldConfigurator>();
            Program.Set(shields.GetComponent<ShieldConfigurator>(), "_shields", new[] { Node("A", shields).transform, Node("B", shields).transform, Node("C", shields).transform });
            TrampolineConfigurator trampoline = Node("Trampoline", structure.gameObject).AddComponent<TrampolineConfigurator>();
            Program.Set(trampoline, "_pointA", Node("A", trampoline.gameObject).transform);
            Program.Set(trampoline, "_pointB", Node("B", trampoline.gameObject).transform);
            trampoline.transform.Find("B").localPosition = new Vector3(0, 10, 0);
            return structure;
        }

        /// <summary>
        /// Turns an object into a wood part: wood material type, its own Rigidbody2D, a 4×1 box
        /// collider and the registered "wood" graphic.
        /// </summary>
        public static StructureMaterialCtrl Wood(GameObject go)
        {
            StructureMaterialCtrl material = go.AddComponent<StructureMaterialCtrl>();
            Program.Set(material, "_materialType", MaterialType.Wood);
            go.AddComponent<Rigidbody2D>();
            go.AddComponent<BoxCollider2D>().size = new Vector2(4, 1);
            go.AddComponent<SVGRenderer>().vectorGraphics = (SVGAsset)Resources.Load("wood");
            return material;
        }

        /// <summary>
        /// The single powerup spawn sits 3 above the structure and offers one powerup.
        /// </summary>
        static NeutralStructureCtrl Neutral(string name)
        {
            NeutralStructureCtrl structure = Prefab<NeutralStructureCtrl>(name);
            Wood(Node("Roof", structure.gameObject));
            PowerupSpawnPoint spawn = Node("Powerup spawn", structure.gameObject).AddComponent<PowerupSpawnPoint>();
            spawn.transform.localPosition = new Vector3(0, 3, 0);
            spawn._availablePowerups = new AbstractPowerupCtrl[] { Powerup(name) };
            return structure;
        }

        static AbstractPowerupCtrl Powerup(string name)
        {
            // Only "Shield", "Trampoline" and "Rain" have their own powerup; any other structure
            // name gets the aggressive weapon boost.
            switch (name)
            {
                case "Shield":
                    return Prefab<ShieldPowerupCtrl>("shield", ("_identifier", "shield"), ("_duration", 2), ("_type", TheNeighbourhood.GameModel.PowerupType.Defensive),
                        ("_shieldPrefab", Prefab<ShieldCtrl>("Shield wall")));
                case "Trampoline":
                    TrampolineCtrl trampoline = Prefab<TrampolineCtrl>("Trampoline");
                    Program.Set(trampoline, "_boing", Part<AudioSource>(trampoline));
                    Program.Set(trampoline, "_animator", Part<Animator>(trampoline));
                    return Prefab<TrampolinePowerupCtrl>("trampoline", ("_identifier", "trampoline"), ("_duration", 1), ("_type", TheNeighbourhood.GameModel.PowerupType.Defensive),
                        ("_trampolinePrefab", trampoline));
                case "Rain":
                    return Prefab<RainOfBombsPowerupCtrl>("rainofbombs", ("_identifier", "rainofbombs"), ("_blockTurnEnd", true), ("_isDangerous", true), ("_rocket", Bullet));
                default:
                    return Prefab<WeaponBoostPowerupCtrl>("boost", ("_identifier", "boost"), ("_duration", 1), ("_type", TheNeighbourhood.GameModel.PowerupType.Aggressive));
            }
        }

        /// <summary>
        /// The minimum and maximum turns before the explosion are both 1, and a wood roof rides on
        /// the Vehicle child.
        /// </summary>
        static TheBigBangStructureCtrl BigBang()
        {
            TheBigBangStructureCtrl structure = Prefab<TheBigBangStructureCtrl>("The Big Bang", ("_minTurnsBeforeExplosion", 1), ("_maxTurnsBeforeExplosion", 1),
                ("_explosionRadius", 40f), ("_maxExplosionForce", 5000f), ("_turnsText", new Text[0]), ("_explosionClip", new SoundConfiguration()));
            Program.Set(structure, "_animator", Part<Animator>(structure));
            GameObject vehicle = Node("Vehicle", structure.gameObject);
            vehicle.AddComponent<TheBigBangVehicle>();
            Program.Set(structure, "_vehicle", vehicle.transform);
            Wood(Node("Roof", vehicle));
            return structure;
        }

        /// <summary>
        /// Each weapon is named after its type, for example "WeaponCtrl", and has power 30 with a
        /// minimum of 5. Its trajectory point prefab is a separate asset carrying an SVGRenderer.
        /// </summary>
        public static T Weapon<T>(BulletCtrl bullet) where T : WeaponCtrl
        {
            T weapon = Prefab<T>("Weapon", ("_name", typeof(T).Name), ("_description", "Fires"), ("_bulletPrefab", bullet), ("_trajectoryPointsAmount", 5),
                ("_predictionTime", 1f), ("_power", 30f), ("_minPower", 5f), ("_boostedParticlesPrefab", Part<ParticleSystem>(null)));
            Program.Set(weapon, "_bulletSpawnPoint", Node("Spawn", weapon.gameObject).transform);
            GameObject point = Node("Point", null);
            Part<SVGRenderer>(point);
            Program.Set(weapon, "_trajectoryPointPrefab", point.transform);
            return weapon;
        }

        /// <summary>
        /// The player list item prefab gets a nickname label, a banner and an Animator.
        /// </summary>
        static void BuildCreation()
        {
            PlayerListItem item = Prefab<PlayerListItem>("Player");
            Program.Set(item, "_nickname", Part<Text>(item));
            Program.Set(item, "_banner", Part<SVGRenderer>(item));
            item.gameObject.AddComponent<Animator>();
            // The three selectors, team-a, central and team-b, offer House, Shield and House
            // respectively.
            Scene<Creation>("Creation", ("_gameViewHandler", ViewHandler()), ("_developmentHUD", new GameObject()),
                ("_animator", Part<Animator>(new GameObject())), ("_gameMode", Label()), ("_mirroredMode", Label()),
                ("_mirroredOn", new GameObject()), ("_mirroredOff", new GameObject()), ("_highLatencyMode", Label()),
                ("_latencyOn", new GameObject()), ("_latencyOff", new GameObject()), ("_teamABannerText", Label()), ("_teamBBannerText", Label()),
                ("_teamAPlayers", new GameObject().transform), ("_teamBPlayers", new GameObject().transform), ("_teamLessPlayers", new GameObject().transform),
                ("_listItemPrefab", item), ("_selectors", new[] { Selector("team-a", "House"), Selector("central", "Shield"), Selector("team-b", "House") }));
        }

        /// <summary>
        /// Each selector lists Random, then the given structure, then Villa.
        /// </summary>
        static StructureSelector Selector(string identifier, string structure)
        {
            return Scene<StructureSelector>(identifier, ("_identifier", identifier), ("_arrows", new[] { Label() }), ("_structureName", new[] { Label() }),
                ("_previewBackground", Part<Image>(new GameObject())), ("_preview", Part<Image>(new GameObject())),
                ("_heroOverlay", new GameObject()), ("_structures", new[] { new StructureDef { name = "Random" }, new StructureDef { name = structure }, new StructureDef { name = "Villa" } }));
        }

        static void BuildMain()
        {
            // Two tagged team spawns sit at x = -30 and 30, each 16×10; the neutral spawn is a
            // tagged empty object at the origin.
            foreach (float x in new[] { -30f, 30f })
            {
                GameObject spawn = new GameObject("Team spawn") { tag = "Team spawn" };
                spawn.transform.position = new Vector3(x, 0, 0);
                Program.Set(spawn.AddComponent<StructureSpawnPoint>(), "_size", new Vector2(16, 10));
            }
            new GameObject("Neutral spawn") { tag = "Neutral spawn" };

            // The camera is tagged MainCamera, bounded by a 200×100 boundary, and gets the three
            // HUD objects it references.
            GameObject camera = new GameObject("Main Camera") { tag = "MainCamera" };
            camera.AddComponent<Camera>();
            CameraBoundary boundary = new GameObject("Boundary").AddComponent<CameraBoundary>();
            boundary.Size = new Vector2(200, 100);
            Program.Set(camera.AddComponent<CameraCtrl>(), "_boundaries", boundary);
            foreach (string hud in new[] { "_babCameraHUDA", "_babCameraHUDB", "_babCamera" })
                Program.Set(camera.GetComponent<CameraCtrl>(), hud, new GameObject(hud));

            GameObject pellet = Node("Pellet", null);
            GameObject bar = new GameObject("Cooldown");
            bar.AddComponent<RectTransform>();
            bar.AddComponent<SVGImage>();
            // InGame has one _scores label, the one ScoreText reads, and uses the same pellet
            // prefab for "bab" and "tom".
            Scene<InGame>("InGame", ("_gameViewHandler", ViewHandler()), ("_cooldownBar", bar.GetComponent<RectTransform>()),
                ("_cooldownAlarm", Part<AudioSource>(new GameObject())), ("_cooldown", Label()), ("_scores", new[] { Label() }),
                ("_modes", new[] { Label() }), ("_teamA", new[] { Label() }), ("_teamB", new[] { Label() }), ("_victoriousTeam", Label()),
                ("_endBackground", Part<SVGImage>(new GameObject())), ("_teamUIA", TeamUI()), ("_teamUIB", TeamUI()),
                ("_charactersPelletPrefabs", new[] { new StringPrefabPair { key = "bab", prefab = pellet.transform }, new StringPrefabPair { key = "tom", prefab = pellet.transform } }),
                ("_tutorialTitle", Label()), ("_tutorialMessage", Label()), ("_tutorialIndication", Label()), ("_currentPlayer", Label()),
                ("_currentPlayerBackgrounds", new SVGImage[0]), ("_winParticles", Part<ParticleSystem>(new GameObject())),
                ("_animator", Part<Animator>(new GameObject())));
        }

        static TeamUI TeamUI()
        {
            TeamUI ui = Scene<TeamUI>("Team", ("_teamName", Label()), ("_playersContainer", Label()));
            // Four pellets, each with a Death child as its death line and its own SVGImage as its
            // overlay.
            for (int i = 0; i < 4; i++)
            {
                GameObject pellet = Node("Pellet", ui.gameObject);
                pellet.AddComponent<SVGImage>();
                Program.Set(pellet.AddComponent<CharacterPellet>(), "_deathLine", Node("Death", pellet));
                Program.Set(pellet.GetComponent<CharacterPellet>(), "_overlay", pellet.GetComponent<SVGImage>());
            }
            return ui;
        }

        /// <summary>
        /// Each call makes a new HUD and a new error popup prefab whose progress bar is the popup's
        /// own RectTransform.
        /// </summary>
        static GameViewHandler ViewHandler()
        {
            GameObject hud = new GameObject("HUD");
            ErrorPopup popup = Prefab<ErrorPopup>("Error", ("_message", Label()));
            popup.gameObject.AddComponent<RectTransform>();
            Program.Set(popup, "_progress", popup.GetComponent<RectTransform>());
            return Scene<GameViewHandler>("View", ("_gameStateHandler", Part<GameViewStateHandler>(new GameObject())),
                ("_hud", hud.transform), ("_popupErrorPrefab", popup), ("_animator", hud.AddComponent<Animator>()));
        }

        static Text Label()
        {
            // The Text sits on a child of a new scene object, since Part always adds a child.
            return Part<Text>(new GameObject());
        }

        /// <summary>
        /// A component on a child of the given object, or on a new asset
        /// </summary>
        static T Part<T>(Object parent) where T : Component
        {
            // A Component parent stands for its GameObject; a null parent is cast as a GameObject,
            // so Node creates a parentless asset instead.
            GameObject owner = parent is Component ? ((Component)parent).gameObject : (GameObject)parent;
            return Node(typeof(T).Name, owner).AddComponent<T>();
        }

        public static GameObject Node(string name, GameObject parent)
        {
            GameObject go = new GameObject(name);
            // Without a parent the object is marked as an asset; otherwise SetParent with false
            // keeps the new object's local position at zero under its parent.
            if (parent == null)
                Engine.MakeAsset(go);
            else
                go.transform.SetParent(parent.transform, false);
            return go;
        }

        static T Scene<T>(string name, params (string, object)[] fields) where T : Component
        {
            // Unlike Prefab, the object stays in the loaded scene and is not marked as an asset.
            return Fill(new GameObject(name).AddComponent<T>(), fields);
        }

        public static T Prefab<T>(string name, params (string, object)[] fields) where T : Component
        {
            return Fill(Node(name, null).AddComponent<T>(), fields);
        }

        static T Asset<T>(params (string, object)[] fields) where T : ScriptableObject
        {
            return Fill(ScriptableObject.CreateInstance<T>(), fields);
        }

        static T Fill<T>(T target, (string, object)[] fields)
        {
            // Pairs are applied in the given order, each through Program.Set by field name.
            foreach ((string field, object value) in fields)
                Program.Set(target, field, value);
            return target;
        }

        static void Register(string path, Object asset)
        {
            // Registered objects are the ones the code above loads back with Resources.Load, as
            // Wood does with "wood".
            Resources.Register(path, asset);
        }
    }
}
