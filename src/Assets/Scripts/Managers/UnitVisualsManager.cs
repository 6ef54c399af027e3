/*
 * Holds settings that designers edit in the inspector: outline settings for a targeted unit,
 * affiliation colors and materials for monsters, the local player, squad mates and remote army
 * players, and a blob shadow offset. It exposes them through read-only properties.
 * SetAllUnitRelativeXRayColor asks every BaseUnit in the scene to rebuild its affiliation visuals
 * from these settings.
 */
using static Assets.Scripts.Utils.TweenEases;
using UnityEngine;
using UnityEngine.Networking;

public class UnitVisualsManager : MonoSingleton<UnitVisualsManager>
{
	/// <summary>
	/// Space and Header draw a gap and a section title above this field in the inspector.
	/// </summary>
	[Tooltip("The width of the outline for the targeted effect")]
	[SerializeField]
	[Space]
	[Header("Targeted Unit Display Parameters")]
	private float _targetedOutlineWidth = 1;

	[Tooltip("The color of the outline for the targeted effect")]
	[SerializeField]
	private Color _targetedOutlineColor = Color.white;

	[Tooltip("The duration of the tween showing the outline for the targeted effect")]
	[SerializeField]
	private float _targetedOutlineTweenDuration;

	[Tooltip("The ease of the tween showing the outline for the targeted effect")]
	[SerializeField]
	private EaseType _targetedOutlineTweenEase = EaseType.linear;
	
	/// <summary>
	/// Both Header attributes apply, giving a section title and a subsection title above this
	/// field.
	/// </summary>
	[Tooltip("The color swatch for monster players")]
	[SerializeField]
	[Space]
	[Header("Unit Affiliation Colors")]
	[Header("Monster Players")]
	private Color _monsterColorLight = Color.red;
	
	[Tooltip("The fresnel color to apply to monsters when playing spawn animation")]
	[SerializeField]
	private Color _monstetSpawnFresnelColor = new Color(0.55f, 0.99f, 1f, 1f);

	[Tooltip("The unit material for local player army units")]
	[SerializeField]
	private Material _localPlayerMaterial;

	[Tooltip("The lighter color swatch for local player UI")]
	[SerializeField]
	[Header("Local Player")]
	private Color _localPlayerColorLight = Color.green;

	[Tooltip("The darker color swatch for local player UI")]
	[SerializeField]
	private Color _localPlayerColorDark = Color.green;

	[Tooltip("The critical health state color swatch for local player UI")]
	[SerializeField]
	private Color _localPlayerCriticalStateColor = Color.red;

	[Tooltip("The unit material for remote player army units")]
	[SerializeField]
	private Material _remotePlayerMaterial;

	[Tooltip("The lighter color swatch for remote squad mate player UI")]
	[SerializeField]
	[Header("Remote Players")]
	private Color _squadColor = Color.blue;

	[Tooltip("The lighter color swatch for remote player UI")]
	[SerializeField]
	private Color _armyColorLight = Color.blue;
	
	[Tooltip("The darker color swatch for local player UI")]
	[SerializeField]
	private Color _armyColorDark = Color.blue;

	/// <summary>
	/// Unity units, added to the height of blob shadows; defaults to 0.3.
	/// </summary>
	[Tooltip("The Y offset to apply to blob shadows on unit models")]
	[SerializeField]
	private float _blobShadowYOffset = 0.3f;
	
	/// <summary>
	/// The properties only have getters, so runtime code can read these inspector values but cannot
	/// change them.
	/// </summary>
	public float TargetedOutlineWidth
	{
		get { return _targetedOutlineWidth; }
	}

	public Color TargetedOutlineColor
	{
		get { return _targetedOutlineColor; }
	}

	public float TargetedOutlineTweenDuration
	{
		get { return _targetedOutlineTweenDuration; }
	}

	public EaseType TargetedOutlineTweenEase
	{
		get { return _targetedOutlineTweenEase; }
	}

	public Color MonsterSpawnFresnelColor
	{
		get { return _monstetSpawnFresnelColor; }
	}

	public float BlobShadowYOffset
	{
		get { return _blobShadowYOffset; }
	}

	public Color LocalPlayerColorLight
	{
		get { return _localPlayerColorLight; }
	}

	public Color LocalPlayerColorDark
	{
		get { return _localPlayerColorDark; }
	}

	public Color LocalPlayerCriticalStateColor
	{
		get { return _localPlayerCriticalStateColor; }
	}

	public Material LocalPlayerMaterial
	{
		get { return _localPlayerMaterial; }
	}
	
	public Color MonsterColorLight
	{
		get { return _monsterColorLight; }
	}

	public Color SquadColor
	{
		get { return _squadColor; }
	}

	public Color ArmyColorLight
	{
		get { return _armyColorLight; }
	}

	public Color ArmyColorDark
	{
		get { return _armyColorDark; }
	}

	public void SetAllUnitRelativeXRayColor()
	{
		// FindObjectsOfType scans the whole scene, so it also reaches units that were never
		// registered with UnitManager. Call it after whatever decides affiliation has changed.
		BaseUnit[] baseUnits = FindObjectsOfType<BaseUnit>();
		foreach (BaseUnit unit in baseUnits)
		{
			unit.SetupUnitAffiliation();
		}
	}

	/// <summary>
	/// These base class hooks are left with no work for this manager.
	/// </summary>
	protected override void InternalInit()
	{
	}

	protected override void InternalOnDestroy()
	{
	}
}
