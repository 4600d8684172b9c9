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

        public static TheNeighbourhoodCtrl Boot()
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
            return Program.Boot();
        }

        public static void Connect(params int[] devices)
        {
            foreach (int device in devices)
                Program.Feed("connect " + device + " Player" + device);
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
