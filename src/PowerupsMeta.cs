/*
 * Supplies powerup tuning values from a ScriptableObject asset under Resources: the shield amount,
 * the rain-of-bombs amount and its min/max duration, and the base powerup prefab. Each static
 * getter reads through Instance, so the first read loads and caches the asset.
 */
using UnityEngine;

using TheNeighbourhood.GameLogic;

public class PowerupsMeta : ScriptableObject
{
    public const string AssetName = "Powerups";
	public const string AssetPath = "Assets/Resources/";
	public const string AssetExt = ".asset";
    
    [SerializeField]
    private int   _amountOfShields;
	[SerializeField]
	private float _rainOfBombsMaxDuration;
    [SerializeField]
    private float _rainOfBombsMinDuration;
	[SerializeField]
	private int   _rainOfBombsAmount;
    [SerializeField]
    private BasePowerupCtrl _basePrefab;

    private static PowerupsMeta _instance;
    /// <summary>
    /// Loaded lazily and cached. A missing asset yields a blank instance, whose getters return
    /// default values.
    /// </summary>
    public static PowerupsMeta Instance
	{
		get
		{
			if (_instance == null)
			{
                _instance = Resources.Load<PowerupsMeta> (AssetName);
				if (_instance == null) {
					_instance = ScriptableObject.CreateInstance<PowerupsMeta>();					
				}
			}
			
			return _instance;
		}
	}

    public static int AmountOfShield { get { return Instance._amountOfShields; } }
    public static int RainOfBombsAmount { get { return Instance._rainOfBombsAmount; } }
    public static float RainOfBombsMinDuration { get { return Instance._rainOfBombsMinDuration; } }
	public static float RainOfBombsMaxDuration { get { return Instance._rainOfBombsMaxDuration; } }
    public static BasePowerupCtrl BasePrefab { get { return Instance._basePrefab; } }
}
