/*
 * Holds the game's tunable settings as a ScriptableObject, loaded once from a Resources asset and
 * read through static properties. When no such asset exists, Instance falls back to a new
 * in-memory instance that carries the field defaults below, so the getters keep working. Object
 * references are null on that instance. The nested serializable classes describe one team and one
 * step of the progression.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;

using TheNeighbourhood.GameLogic;

/// <summary>
/// The game's settings
/// </summary>
public class TNBH : ScriptableObject
{
    /// <summary>
    /// This is the path given to Resources.Load, so the asset must sit directly inside a Resources
    /// folder with this file name.
    /// </summary>
    public const string AssetName = "TNBH";

    [Serializable]
    public class TeamConfiguration
    {
        public Color color;
        public string teamName;
    }

    /// <summary>
    /// One progression entry. availableBabs starts as an empty list, so a new entry never holds
    /// null there.
    /// </summary>
    [Serializable]
    public class ProgressionCombination
    {
        public int progressionLevel;
        public List<string> availableBabs = new List<string>();
        public bool hasTimeout;
        public string message;
        public string indication;
    }

    /// <summary>
    /// Field initializers only give the defaults of a new instance; once the asset is loaded, the
    /// values saved in it replace them.
    /// </summary>
    [SerializeField]
    private string _version = "1.0";
    [SerializeField]
    private int _numberOfTeams = 2;
    [SerializeField]
    private TeamConfiguration[] _teams =
    {
        new TeamConfiguration { color = new Color(0.42f, 0.75f, 0.27f), teamName = "green" },
        new TeamConfiguration { color = new Color(0.56f, 0.32f, 0.75f), teamName = "purple" }
    };
    [SerializeField]
    private Color[] _playerColors =
    {
        new Color(0.93f, 0.26f, 0.21f), new Color(0.13f, 0.59f, 0.95f), new Color(1f, 0.76f, 0.03f),
        new Color(0.91f, 0.12f, 0.39f), new Color(0f, 0.74f, 0.83f), new Color(1f, 0.6f, 0f),
        new Color(0.47f, 0.33f, 0.28f), new Color(0.38f, 0.49f, 0.55f)
    };
    [SerializeField]
    private ProgressionCombination[] _progression = new ProgressionCombination[0];
    [SerializeField]
    private string[] _premiumStructures = new string[0];
    [SerializeField]
    private string[] _excludedBabsFromLatencyMode = new string[0];
    [SerializeField]
    private int _maxNumberOfCharactersPerTeam = 3;
    [SerializeField]
    private float _timeBeforeNextTurn = 1f;
    [SerializeField]
    private float _maxTurnTime = 30f;
    [SerializeField]
    private float _timeBeforePlaying = 2f;
    [SerializeField]
    private float _tutorialDisplayDuration = 5f;
    [SerializeField]
    private float _movementThreshold = 0.1f;
    [SerializeField]
    private AudioMixerGroup _effectsMixerGroup;
    [SerializeField]
    private AudioMixerGroup _materialsMixerGroup;
    /// <summary>
    /// Scene and prefab references have no default, so on an instance made by CreateInstance they
    /// stay null, and their getters return null.
    /// </summary>
    [SerializeField]
    private CharacterCtrl _fallbackBab;
    [SerializeField]
    private Transform _weaponName;
    [SerializeField]
    private SuicideCannonCtrl _suicideWeapon;
    [SerializeField]
    private Transform _fingerLine;
    [SerializeField]
    private Transform _fingerCircle;
    [SerializeField]
    private Transform _fingerStart;

    private static TNBH _instance;
    public static TNBH Instance
    {
        get
        {
            // Unity's overloaded == also treats a destroyed settings object as null, so the load
            // runs again in that case. A missing asset yields an unsaved instance that holds the
            // defaults above.
            if (_instance == null)
            {
                _instance = Resources.Load<TNBH>(AssetName);
                if (_instance == null)
                {
                    _instance = ScriptableObject.CreateInstance<TNBH>();
                }
            }

            return _instance;
        }
    }

    public static bool IsPremium(string structureName)
    {
        // A null name returns false before the lookup. The match is exact and case-sensitive, so
        // "A" does not match "a".
        return structureName != null && Instance._premiumStructures.Contains(structureName);
    }

    public static string Version { get { return Instance._version; } }
    public static int NumberOfTeams { get { return Instance._numberOfTeams; } }
    /// <summary>
    /// Builds a new array on each call, in _teams order, so writing into it changes nothing. The
    /// other array getters return the stored arrays, whose elements callers can overwrite.
    /// </summary>
    public static Color[] TeamColors { get { return Instance._teams.Select(t => t.color).ToArray(); } }
    public static TeamConfiguration[] Teams { get { return Instance._teams; } }
    public static Color[] PlayerColors { get { return Instance._playerColors; } }
    public static ProgressionCombination[] Progression { get { return Instance._progression; } }
    public static string[] ExcludedBabsFromLatencyMode { get { return Instance._excludedBabsFromLatencyMode; } }
    public static int MaxNumberOfCharactersPerTeam { get { return Instance._maxNumberOfCharactersPerTeam; } }
    public static float TimeBeforeNextTurn { get { return Instance._timeBeforeNextTurn; } }
    public static float MaxTurnTime { get { return Instance._maxTurnTime; } }
    public static float TimeBeforePlaying { get { return Instance._timeBeforePlaying; } }
    public static float TutorialDisplayDuration { get { return Instance._tutorialDisplayDuration; } }
    public static float MovementThreshold { get { return Instance._movementThreshold; } }
    public static AudioMixerGroup EffectsMixerGroup { get { return Instance._effectsMixerGroup; } }
    public static AudioMixerGroup MaterialsMixerGroup { get { return Instance._materialsMixerGroup; } }
    public static CharacterCtrl FallbackBab { get { return Instance._fallbackBab; } }
    public static Transform WeaponName { get { return Instance._weaponName; } }
    public static SuicideCannonCtrl SuicideWeapon { get { return Instance._suicideWeapon; } }
    public static Transform FingerLine { get { return Instance._fingerLine; } }
    public static Transform FingerCircle { get { return Instance._fingerCircle; } }
    public static Transform FingerStart { get { return Instance._fingerStart; } }
}
