// The start: a console program that plays Unity's part for the game's persistent object.
// It makes the GameObject holding TheNeighbourhoodCtrl, runs frames
// of 1/60 s of game time, and reads the phones' lines from standard input:
//   connect ID NICKNAME | disconnect ID | ID JSON | wait SECONDS
using System;
using System.Reflection;
using NDream.AirConsole;
using TheNeighbourhood.GameLogic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;

public static class Program
{
    public const float FrameTime = 1f / 60f;

    public static void Main()
    {
        // Subscribed before Boot so that whatever the game sends while it starts is printed too.
        AirConsole.instance.Sent += (deviceId, data) =>
            Console.WriteLine((deviceId.HasValue ? "to " + deviceId : "to all") + ": " + Newtonsoft.Json.JsonConvert.SerializeObject(data));
        Boot();

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            Feed(line);
        }
    }

    /// <summary>
    /// Makes the game's persistent object as Unity would load it from the Menu scene, and runs its first frame
    /// </summary>
    public static TheNeighbourhoodCtrl Boot()
    {
        // LoadScene only queues the load; the frame that follows runs it, so Menu is the current
        // scene before the controller wakes.
        SceneManager.LoadScene("Menu");
        Engine.Frame(FrameTime);

        GameObject go = new GameObject("TheNeighbourhood");
        // Kept inactive so that Awake waits until _soundManagerPrefab is set, as Unity fills
        // serialized fields before Awake.
        go.SetActive(false);
        TheNeighbourhoodCtrl ctrl = go.AddComponent<TheNeighbourhoodCtrl>();
        Set(ctrl, "_soundManagerPrefab", SoundManagerPrefab());
        go.SetActive(true);

        // This frame runs Start, and Ready comes after it, once the game has subscribed to
        // onReady.
        Engine.Frame(FrameTime);
        AirConsole.instance.Ready();
        return ctrl;
    }

    /// <summary>
    /// Plays one line of input: a phone joins or leaves, a phone sends JSON, or game time passes
    /// </summary>
    public static void Feed(string line)
    {
        // There are at most three pieces, so a nickname keeps its spaces: "connect 2 Big Bob"
        // gives the nickname "Big Bob".
        string[] words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
            return;

        switch (words[0])
        {
            case "connect":
                AirConsole.instance.Connect(int.Parse(words[1]), words.Length > 2 ? words[2] : "Player");
                break;
            case "disconnect":
                AirConsole.instance.Disconnect(int.Parse(words[1]));
                break;
            case "wait":
                // The invariant culture makes "0.5" parse the same in every locale.
                Wait(float.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture));
                break;
            default:
                int deviceId;
                if (!int.TryParse(words[0], out deviceId))
                {
                    Console.WriteLine("unknown line: " + line);
                    return;
                }
                // This takes the rest of the line rather than words[1], so JSON containing spaces
                // stays whole.
                AirConsole.instance.Send(deviceId, line.Trim().Substring(words[0].Length));
                break;
        }
        // Every line costs one frame, so the game reacts before the next line is read.
        Engine.Frame(FrameTime);
    }

    public static void Wait(float seconds)
    {
        // For example, "wait 0.11" runs 7 frames here (t = 0 to 6/60) and Feed then adds one more;
        // 0 or less runs none.
        for (float t = 0; t < seconds; t += FrameTime)
        {
            Engine.Frame(FrameTime);
        }
    }

    /// <summary>
    /// Sets a serialized field, as the editor's files would
    /// </summary>
    public static void Set(object target, string field, object value)
    {
        Type type = target.GetType();
        FieldInfo info = null;
        // GetField does not return a base class's private fields, so the search climbs the chain.
        // A name found nowhere leaves info null, and SetValue then throws.
        while (info == null && type != null)
        {
            info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            type = type.BaseType;
        }
        info.SetValue(target, value);
    }

    private static SoundManager SoundManagerPrefab()
    {
        GameObject prefab = new GameObject("SoundManager");
        // The prefab is made an asset before the SoundManager is added, so the SoundManager is
        // never woken.
        Engine.MakeAsset(prefab);
        SoundManager soundManager = prefab.AddComponent<SoundManager>();
        foreach (string source in new[] { "_click", "_claps", "_playerChanged", "_musicSlot1", "_musicSlot2", "_powerup" })
        {
            Set(soundManager, source, prefab.AddComponent<AudioSource>());
        }
        foreach (string clip in new[] { "_menuMusic", "_victoryMusic", "_aimingMusic" })
        {
            Set(soundManager, clip, new AudioClip());
        }
        Set(soundManager, "_firingMusics", new[] { new AudioClip() });
        Set(soundManager, "_masterMixer", new AudioMixer());
        Set(soundManager, "_playerJoinedATeam", new SoundConfiguration());
        Set(soundManager, "_playerLoginAndLogout", new SoundConfiguration());
        return soundManager;
    }
}
