using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using NDream.AirConsole;
using Newtonsoft.Json.Linq;
using TheNeighbourhood.GameLogic;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Boots the game as the example does, from a fresh scene, and plays the phones' part
    /// </summary>
    public static class Fixture
    {
        public static TheNeighbourhood.GameModel.TheNeighbourhood Model { get { return TheNeighbourhoodCtrl.Model; } }

        public static TheNeighbourhoodCtrl Boot(params string[] neutralStructures)
        {
            Engine.Reset();
            AirConsole.Reset();
            Time.timeScale = 1f;
            // What a new run of the game finds empty
            ClearStatic(typeof(TheNeighbourhoodCtrl), "_instance", "_model");
            ClearStatic(typeof(GameCtrl), "_model");
            ClearStatic(typeof(RoundCtrl), "_model");
            ClearStatic(typeof(SoundManager), "_instance");
            ClearStatic(typeof(TNBH), "_instance");
            ClearStatic(typeof(PowerupsMeta), "_instance");
            ClearStatic(typeof(MaterialsProperties), "_instance");
            Scenes.Install(neutralStructures.Length > 0 ? neutralStructures : new[] { "Shield" });
            return Program.Boot();
        }

        /// <summary>
        /// Two phones join, one in each team, and the master starts the game
        /// </summary>
        public static void StartGame(params string[] neutralStructures)
        {
            StartGame(null, neutralStructures);
        }

        /// <summary>
        /// The same, with what the phones do in the Creation scene before the start
        /// </summary>
        public static void StartGame(System.Action inCreation, params string[] neutralStructures)
        {
            Boot(neutralStructures);
            Connect(1, 2);
            Program.Wait(1.1f);
            Press(1, "buttoncreategame");
            Press(1, "buttonjointeam1");
            Press(2, "buttonjointeam2");
            if (inCreation != null)
                inCreation();
            Press(1, "buttonstartgame");
            Program.Wait(1.2f);
        }

        /// <summary>
        /// A serialized or private field of the game's
        /// </summary>
        public static T Get<T>(object target, string field)
        {
            System.Type type = target.GetType();
            while (type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) == null)
                type = type.BaseType;
            return (T)type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(target);
        }

        public static void Connect(params int[] devices)
        {
            foreach (int device in devices)
                Program.Feed("connect " + device + " Player" + device);
        }

        /// <summary>
        /// The current player's phone aims, then fires: the bullet that flies
        /// </summary>
        public static BulletCtrl Fire()
        {
            string device = RoundCtrl.Model.CurrentPlayer.Id;
            Program.Feed(device + " {\"launcher\":{\"touch\":true,\"degree\":45,\"distance\":100}}");
            Program.Wait(0.2f);
            Program.Feed(device + " {\"launcher\":{\"touch\":false}}");
            return Object.FindObjectsOfType<BulletCtrl>().Single(b => b.IsCurrent);
        }

        public static void Press(int device, string button)
        {
            Program.Feed(device + " {\"" + button + "\":true}");
        }

        /// <summary>
        /// The messages of a type that a phone got, broadcasts included
        /// </summary>
        public static List<JObject> Got(int device, string type)
        {
            return AirConsole.instance.sentMessages
                .Where(m => m.DeviceId == null || m.DeviceId == device)
                .Select(m => JObject.Parse(m.Json))
                .Where(m => (string)m["type"] == type)
                .ToList();
        }

        /// <summary>
        /// What the game logs while it plays the given part
        /// </summary>
        public static string Log(System.Action play)
        {
            System.IO.TextWriter console = System.Console.Out;
            System.IO.StringWriter log = new System.IO.StringWriter();
            System.Console.SetOut(log);
            try
            {
                play();
            }
            finally
            {
                System.Console.SetOut(console);
            }
            return log.ToString();
        }

        public static void Forget()
        {
            AirConsole.instance.sentMessages.Clear();
        }

        public static void ClearStatic(System.Type type, params string[] fields)
        {
            foreach (string field in fields)
                type.GetField(field, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        }
    }
}
