/*
 * Provides per-material settings (mass, drag, hit points, joint settings, destruction effects and
 * sounds) from a ScriptableObject asset stored under Resources. The static Properties and
 * GetPropertiesOf both go through Instance, which loads the asset on first use and caches it.
 * Entries are looked up by MaterialType.
 */
using System;
using System.Linq;
using UnityEngine;

using TheNeighbourhood.GameLogic;

public class MaterialsProperties : ScriptableObject {

	/// <summary>
	/// AssetName is the name Resources.Load searches for. Path, name and extension together give
	/// the asset's file location.
	/// </summary>
	public const string AssetName = "MaterialsProperties";
	public const string AssetPath = "Assets/Resources/";
	public const string AssetExt = ".asset";

	[Serializable]
	public class MaterialMeta {
		[SerializeField]
		private MaterialType _type;
		[SerializeField]
		private float _mass;
		[SerializeField]
		private float _angularDrag;
		[SerializeField] 
		private float _linearDrag;
		[SerializeField]
		private int _hitPoints;
		[SerializeField]
		private int _jointsBreakForce;
		[SerializeField]
		private int _jointsFrequency;
		[SerializeField]
		private int _jointsDampingRatio;
		[SerializeField]
		private ParticleSystem _particleSystemPrefab;
        [SerializeField]
        private Transform      _particleSystemPrefabPermanent;
        [SerializeField]
        private AudioClip[]    _destroyClips;
        [SerializeField]
        private bool           _isInvulnerable;

		public MaterialType Type { get { return _type; } set { _type = value; } }

        public float Mass { get { return _mass; } set { _mass = value; } }

        public float AngularDrag { get { return _angularDrag; } set { _angularDrag = value; } }

        public float LinearDrag { get { return _linearDrag; } set { _linearDrag = value; } }

        public int HitPoints { get { return _hitPoints; } set { _hitPoints = value; } }

        public int JointsBreakForce { get { return _jointsBreakForce; } set { _jointsBreakForce = value; } }

        public int JointsFrequency { get { return _jointsFrequency; } set { _jointsFrequency = value; } }

        public int JointsDampingRatio { get { return _jointsDampingRatio; } set { _jointsDampingRatio = value; } }

        public AudioClip[] DestroyClips { get { return _destroyClips; } set { _destroyClips = value; } }

        public bool IsInvulnerable { get { return _isInvulnerable; } set { _isInvulnerable = value; } }

        public ParticleSystem ParticleSystem { get { return _particleSystemPrefab; } set { _particleSystemPrefab = value; } }
        
        public Transform ParticleSystemPermanent { get { return _particleSystemPrefabPermanent; } set { _particleSystemPrefabPermanent = value; } }
	}

	[SerializeField]
	private MaterialMeta[] _properties;

	private static MaterialsProperties _instance;
	/// <summary>
	/// On first access this loads the asset. If the asset is missing, it creates a blank in-memory
	/// instance instead, so callers never get null. Unity's == null also reports a destroyed
	/// instance as null, so one is loaded again.
	/// </summary>
	public static MaterialsProperties Instance
	{
		get
		{
			if (_instance == null)
			{
                _instance = Resources.Load<MaterialsProperties> (AssetName);
				if (_instance == null) {
					_instance = ScriptableObject.CreateInstance<MaterialsProperties>();					
				}
			}
			
			return _instance;
		}
	}

	public static MaterialMeta[] Properties {
		get {
			return Instance._properties;
			}
	}
	
    public static MaterialMeta GetPropertiesOf(MaterialType type)
    {
        // SingleOrDefault returns null when no entry has the type, throws
        // InvalidOperationException when two entries share it, and throws ArgumentNullException if
        // the array is null.
        return Instance._properties.SingleOrDefault(p => p.Type == type);
    }
}
