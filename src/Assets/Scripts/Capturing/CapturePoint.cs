/*
 * Runs a networked capture point. On the server it periodically box-casts for live units standing
 * on the point and splits them into army and monster lists. Capture time grows only while monsters
 * hold the point with no army present. The server pushes its state to clients through three sync
 * vars: hooks on the two booleans choose one of three visual sets, and each client eases a
 * displayed capture time toward the synced one to drive cracks, sparks and a progress bar. When
 * the time reaches the limit, the server removes the monster-blocking collider, disables the
 * component, raises Captured and sends an RPC so clients do the same.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.FX;
using Assets.Scripts.Managers;
using Assets.Scripts.UI;
using Assets.Scripts.Utils;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// The box collider's center and size define the area scanned for units on the server.
/// </summary>
[RequireComponent(typeof(BoxCollider))]
[NetworkSettings(sendInterval = 0.3f, channel = 4)]
public class CapturePoint : NetworkBehaviour
{
	/// <summary>
	/// Client-side record of the visual set last applied, so the Set*Visuals methods fire animator
	/// triggers only on a change.
	/// </summary>
	private enum CapturePointState
	{
		Idle,
		MonsterOccupying,
		Contested
	}

	[SerializeField]
	[Range(1f, 200f)]
	[Tooltip("The time it takes to capture the point")]
	[Header("Logic parameters")]
	private float _captureTime = 10f;

	[Range(0f, 1f)]
	[Tooltip("How often to refresh which units are standing on capture point")]
	[SerializeField]
	private float _unitRefreshTime = 0.3f;

	[Range(0f, 1f)]
	[SerializeField]
	[Tooltip("The percentage of capture at which cracks begin to appear")]
	[Space]
	[Header("Visual parameters")]
	private float _cracksStartPercentage = 0.8f;

	[SerializeField]
	[Range(0f, 10f)]
	[Tooltip("The maximum value for the cracks renderer x scale property at which the cracks are fully visible")]
	private float _cracksMaxValue = 0.5f;

	[Range(0f, 1f)]
	[SerializeField]
	[Tooltip("The percentage of capture at which the right side sparks appear")]
	private float _rightsideSparksAppearPercentage = 0.7f;

	[Tooltip("The collider which blocks the monsters from progressing")]
	[SerializeField]
	[Space]
	[Header("Components")]
	private Collider _monsterCollider;

	[Tooltip("The container for the barrier visual elements")]
	[SerializeField]
	private GameObject _barrierContainer;

	[SerializeField]
	[Tooltip("The animator controlling the barrier")]
	private Animator _barrierAnimator;

	[Tooltip("The sirens visual container")]
	[SerializeField]
	private GameObject _sirensContainer;

	[Tooltip("The animator controlling the frame")]
	[SerializeField]
	private Animator _frameAnimator;

	[Tooltip("The main particle system for the destruction effect")]
	[SerializeField]
	private ParticleSystem _destructionEffectMainParticleSystem;

	[SerializeField]
	[Tooltip("The main particle system for the left side sparks effect")]
	private ParticleSystem _sparksLeftParticleSystem;

	[SerializeField]
	[Tooltip("The main particle system for the right side sparks effect")]
	private ParticleSystem _sparksRightParticleSystem;

	[Tooltip("The renderer displaying the barrier cracks")]
	[SerializeField]
	private MaterialController _cracksMaterialController;

	[Tooltip("The prefab of the progress bar UI")]
	[SerializeField]
	private CapturePointProgressBar _progressBarUiPrefab;

	/// <summary>
	/// Written only by the server; clients have no hook for it and read it each frame in
	/// ClientUpdate as the target for the displayed time.
	/// </summary>
	[SyncVar]
	private float _currentCaptureTimeSyncVar;

	[SyncVar(hook = "OnIsContestedSyncVarChanged")]
	private bool _isContestedSyncVar;

	[SyncVar(hook = "OnIsMonsterOnPointSyncVarChanged")]
	private bool _isMonsterOnPointSyncVar;

	/// <summary>
	/// Set once per side, on the first frame of unopposed monster occupation, so Activated is
	/// raised at most once on the server and once on each client.
	/// </summary>
	private bool _isActivated;

	/// <summary>
	/// Server-only accumulated seconds, clamped to _captureTime; it is never written on a pure
	/// client, so IsCaptured stays false there.
	/// </summary>
	private float _timeCaptured;

	private int _monsterCountOnPoint;

	private int _armyCountOnPoint;

	private BoxCollider _captureCollider;

	private float _currentCaptureTimeDisplayed;

	private float _currentCaptureProgress;

	private CapturePointState _capturePointState;

	private CapturePointProgressBar _capturePointProgressBar;

	private float _nextUnitCheckTime;

	/// <summary>
	/// Both lists are rebuilt only on each scan, so between scans they can still hold units that
	/// have died or left.
	/// </summary>
	private readonly List<BaseUnit> _monstersOnPoint = new List<BaseUnit>();

	private readonly List<BaseUnit> _armyOnPoint = new List<BaseUnit>();

	public event Action<CapturePoint> Captured;

	public event Action<CapturePoint> Activated;

	public bool IsCaptured
	{
		get
		{
			return _timeCaptured >= _captureTime;
		}
	}

	public List<BaseUnit> ArmyUnitsOnPoint
	{
		// Returns the live list itself, so callers see it change on every rescan.
		get
		{
			return _armyOnPoint;
		}
	}

	public int AmountOfMonsterUnitsOnPointServer
	{
		get
		{
			return _monstersOnPoint.Count;
		}
	}

	public override void OnStartServer()
	{
		base.OnStartServer();
		// Cached only on the server, where TryRefreshUnitCount needs it for the box cast.
		_captureCollider = GetComponent<BoxCollider>();
		MonoSingleton<CapturePointManager>.instance.RegisterCapturePoint(this);
	}

	[Server]
	public bool IsMonsterInPoint(BaseUnit unit)
	{
		if (!NetworkServer.active)
		{
			Debug.LogWarning("[Server] function 'System.Boolean CapturePoint::IsMonsterInPoint(BaseUnit)' called on client");
			return false;
		}
		return _monstersOnPoint.Contains(unit);
	}

	[Server]
	public bool IsArmyInPoint()
	{
		if (!NetworkServer.active)
		{
			Debug.LogWarning("[Server] function 'System.Boolean CapturePoint::IsArmyInPoint()' called on client");
			return false;
		}
		return _armyOnPoint.Count > 0;
	}

	[Server]
	public bool IsArmyInPoint(BaseUnit unit)
	{
		if (!NetworkServer.active)
		{
			Debug.LogWarning("[Server] function 'System.Boolean CapturePoint::IsArmyInPoint(BaseUnit)' called on client");
			return false;
		}
		return _armyOnPoint.Contains(unit);
	}

	[Server]
	private void ServerUpdate()
	{
		if (!NetworkServer.active)
		{
			Debug.LogWarning("[Server] function 'System.Void CapturePoint::ServerUpdate()' called on client");
			return;
		}
		TryRefreshUnitCount();
		// With no monsters the timer neither advances nor decays, so partial progress is kept
		// until monsters return.
		if (_monsterCountOnPoint <= 0)
		{
			_isMonsterOnPointSyncVar = false;
			return;
		}
		_isMonsterOnPointSyncVar = true;
		// Any army unit on the point freezes the timer and marks the point contested.
		if (_armyCountOnPoint > 0)
		{
			_isContestedSyncVar = true;
			foreach (BaseUnit armyUnit in _armyOnPoint)
			{
				armyUnit.EventHandler.RegisterCapturePointEvent(Time.deltaTime, false);
			}
			return;
		}
		// Monster units are reported with true each frame of unopposed occupation, army units with
		// false while contesting.
		foreach (BaseUnit monsterUnit in _monstersOnPoint)
		{
			monsterUnit.EventHandler.RegisterCapturePointEvent(Time.deltaTime, true);
		}
		if (!_isActivated)
		{
			_isActivated = true;
			this.Activated.SafeInvoke(this);
		}
		_isContestedSyncVar = false;
		// Example: with _captureTime 10, _timeCaptured 9.99 and a delta of 0.02, the sum 10.01
		// clamps to 10 and IsCaptured becomes true.
		_timeCaptured = Mathf.Min(_timeCaptured + Time.deltaTime, _captureTime);
		_currentCaptureTimeSyncVar = _timeCaptured;
		// PointCaptured disables the component, which stops Update, so this branch runs once.
		if (IsCaptured)
		{
			PointCaptured();
		}
	}

	private void TryRefreshUnitCount()
	{
		// Rescans when Time.time reaches the scheduled time; with a refresh time of 0.3 the counts
		// are held for 0.3 seconds between scans.
		if (!(_nextUnitCheckTime > Time.time))
		{
			_nextUnitCheckTime = Time.time + _unitRefreshTime;
			_monstersOnPoint.Clear();
			_armyOnPoint.Clear();
			Collider[] colliders;
			// Counts and lists are reset before the cast, so a null result leaves the point empty.
			_monsterCountOnPoint = (_armyCountOnPoint = 0);
			// The box is centered at the transform position plus the collider center, uses the
			// transform rotation and the collider size reduced to two dimensions, and is filtered
			// by the layer mask.
			if ((colliders = PhysicsCastingUtil.BoxCast(base.transform.position + _captureCollider.center, base.transform.rotation, _captureCollider.size.ToVector2(), 768)) == null)
			{
				return;
			}
			foreach (Collider hitCollider in colliders)
			{
				if (hitCollider.gameObject.activeInHierarchy)
				{
					BaseUnit unit = hitCollider.GetComponent<BaseUnit>();
					// Colliders without a BaseUnit and dead units are skipped.
					if (!(unit == null) && unit.Damageable.IsAlive)
					{
						// Every live unit whose type is not an army type is counted as a monster.
						if (unit.Type.IsArmyUnitType())
						{
							_armyOnPoint.Add(unit);
							_armyCountOnPoint++;
						}
						else
						{
							_monstersOnPoint.Add(unit);
							_monsterCountOnPoint++;
						}
					}
				}
			}
		}
	}

	[Server]
	private void PointCaptured()
	{
		if (!NetworkServer.active)
		{
			Debug.LogWarning("[Server] function 'System.Void CapturePoint::PointCaptured()' called on client");
			return;
		}
		// Removing the blocking collider's object lets monsters move past the point.
		UnityEngine.Object.Destroy(_monsterCollider.gameObject);
		base.enabled = false;
		this.Captured.SafeInvoke(this);
		RpcPointCaptured();
	}

	private void Update()
	{
		// A host is both server and client, so both updates can run in the same frame.
		if (WelrenexNetworkManager.IsServer)
		{
			ServerUpdate();
		}
		if (WelrenexNetworkManager.IsClient && NetworkClient.active)
		{
			ClientUpdate();
		}
	}

	[Client]
	private void OnIsContestedSyncVarChanged(bool isContestedSyncVar)
	{
		if (!NetworkClient.active)
		{
			Debug.LogWarning("[Client] function 'System.Void CapturePoint::OnIsContestedSyncVarChanged(System.Boolean)' called on server");
		}
		else
		{
			// With a hook set, UNET does not assign the new value itself, so the hook stores it
			// before refreshing visuals.
			_isContestedSyncVar = isContestedSyncVar;
			UpdateVisuals();
		}
	}

	[Client]
	private void OnIsMonsterOnPointSyncVarChanged(bool isMonsterOnPointSyncVar)
	{
		if (!NetworkClient.active)
		{
			Debug.LogWarning("[Client] function 'System.Void CapturePoint::OnIsMonsterOnPointSyncVarChanged(System.Boolean)' called on server");
			return;
		}
		_isMonsterOnPointSyncVar = isMonsterOnPointSyncVar;
		UpdateVisuals();
	}

	[Client]
	private void UpdateVisuals()
	{
		// No monster on the point means idle visuals even if army units stand there; contested is
		// shown only when monsters and army are both present.
		if (!NetworkClient.active)
		{
			Debug.LogWarning("[Client] function 'System.Void CapturePoint::UpdateVisuals()' called on server");
		}
		else if (!_isMonsterOnPointSyncVar)
		{
			SetIdleVisuals();
		}
		else if (_isContestedSyncVar)
		{
			SetContestedVisuals();
		}
		else
		{
			SetMonsterOccupyingVisuals();
		}
	}

	[Client]
	private void ClientUpdate()
	{
		if (!NetworkClient.active)
		{
			Debug.LogWarning("[Client] function 'System.Void CapturePoint::ClientUpdate()' called on server");
		}
		else
		{
			// Runs only while the displayed time lags the synced time; the synced time never
			// decreases, so the displayed value climbs at real-time rate and never overshoots.
			if (!(_currentCaptureTimeDisplayed >= _currentCaptureTimeSyncVar))
			{
				if (!_isActivated && _isMonsterOnPointSyncVar && !_isContestedSyncVar)
				{
					_isActivated = true;
					this.Activated.SafeInvoke(this);
				}
				// Example: synced 4.3, displayed 4.0 and a delta of 0.1 give 4.1; a delta of 0.5
				// would clamp to 4.3.
				_currentCaptureTimeDisplayed = Mathf.Min(_currentCaptureTimeDisplayed + Time.deltaTime, _currentCaptureTimeSyncVar);
				// The fraction runs from 0 to 1 because the synced time is clamped to _captureTime
				// on the server.
				_currentCaptureProgress = _currentCaptureTimeDisplayed / _captureTime;
				UpdateCracksVisual();
				UpdateRightsideSparks();
				UpgradeProgressBarValue();
			}
		}
	}

	[Client]
	private void UpgradeProgressBarValue()
	{
		if (!NetworkClient.active)
		{
			Debug.LogWarning("[Client] function 'System.Void CapturePoint::UpgradeProgressBarValue()' called on server");
		}
		else
		{
			if (_capturePointProgressBar == null)
			{
				return;
			}
			_capturePointProgressBar.Value = _currentCaptureProgress;
		}
	}

	[Client]
	private void SetProgressBarContested(bool isContested)
	{
		if (!NetworkClient.active)
		{
			Debug.LogWarning("[Client] function 'System.Void CapturePoint::SetProgressBarContested(System.Boolean)' called on server");
		}
		else
		{
			if (_capturePointProgressBar == null)
			{
				return;
			}
			_capturePointProgressBar.IsContested = isContested;
		}
	}

	[Client]
	private void SetProgressBarVisiblity(bool isVisible)
	{
		if (!NetworkClient.active)
		{
			Debug.LogWarning("[Client] function 'System.Void CapturePoint::SetProgressBarVisiblity(System.Boolean)' called on server");
		}
		else
		{
			if (_capturePointProgressBar == null)
			{
				return;
			}
			_capturePointProgressBar.gameObject.SetActive(isVisible);
		}
	}

	[Client]
	private void UpdateRightsideSparks()
	{
		if (!NetworkClient.active)
		{
			Debug.LogWarning("[Client] function 'System.Void CapturePoint::UpdateRightsideSparks()' called on server");
		}
		else if (!(_currentCaptureProgress < _rightsideSparksAppearPercentage))
		{
			_sparksRightParticleSystem.Play();
		}
	}

	[ClientRpc(channel = 4)]
	private void RpcPointCaptured()
	{
		// On a host, PointCaptured has already destroyed the collider and raised Captured, so only
		// a pure client repeats those steps.
		if (!base.isServer)
		{
			UnityEngine.Object.Destroy(_monsterCollider.gameObject);
			base.enabled = false;
			this.Captured.SafeInvoke(this);
		}
		// Visual teardown runs on every client, including the host.
		SetBarrierDestroyed();
		SetIdleVisuals();
		SetProgressBarVisiblity(false);
	}

	[Client]
	private void SetBarrierDestroyed()
	{
		if (!NetworkClient.active)
		{
			Debug.LogWarning("[Client] function 'System.Void CapturePoint::SetBarrierDestroyed()' called on server");
			return;
		}
		_barrierContainer.SetActive(false);
		_destructionEffectMainParticleSystem.Play();
	}

	[Client]
	private void SetIdleVisuals()
	{
		if (!NetworkClient.active)
		{
			Debug.LogWarning("[Client] function 'System.Void CapturePoint::SetIdleVisuals()' called on server");
		}
		else
		{
			// The field starts as Idle by enum default, so a first idle call fires no triggers.
			if (_capturePointState == CapturePointState.Idle)
			{
				return;
			}
			_capturePointState = CapturePointState.Idle;
			_frameAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.Idle);
			_barrierAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.Idle);
			_sirensContainer.SetActive(false);
			SetProgressBarContested(false);
		}
	}

	[Client]
	private void SetMonsterOccupyingVisuals()
	{
		if (!NetworkClient.active)
		{
			Debug.LogWarning("[Client] function 'System.Void CapturePoint::SetMonsterOccupyingVisuals()' called on server");
			return;
		}
		if (_capturePointState == CapturePointState.MonsterOccupying)
		{
			return;
		}
		_capturePointState = CapturePointState.MonsterOccupying;
		_frameAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.MonsterOccupying);
		_barrierAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.MonsterOccupying);
		// The left sparks and sirens are null-checked here, unlike in the other visual methods.
		if (_sparksLeftParticleSystem != null)
		{
			_sparksLeftParticleSystem.Play();
		}
		if (_sirensContainer != null)
		{
			_sirensContainer.SetActive(true);
		}
		SetProgressBarVisiblity(true);
		SetProgressBarContested(false);
	}

	[Client]
	private void SetContestedVisuals()
	{
		if (!NetworkClient.active)
		{
			Debug.LogWarning("[Client] function 'System.Void CapturePoint::SetContestedVisuals()' called on server");
			return;
		}
		if (_capturePointState == CapturePointState.Contested)
		{
			return;
		}
		_capturePointState = CapturePointState.Contested;
		// The barrier returns to its idle animation while the frame shows army occupation.
		_frameAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.ArmyOccupying);
		_barrierAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.Idle);
		SetProgressBarVisiblity(true);
		SetProgressBarContested(true);
	}

	[Client]
	private void UpdateCracksVisual()
	{
		if (!NetworkClient.active)
		{
			Debug.LogWarning("[Client] function 'System.Void CapturePoint::UpdateCracksVisual()' called on server");
			return;
		}
		// Example: with start 0.8, max 0.5 and progress 0.9, the value is (1 - 0.1 / 0.2) * 0.5 =
		// 0.25; it stays at 0.5 below 0.8 and reaches 0 at full capture.
		float value = (1f - Mathf.Max(0f, _currentCaptureProgress - _cracksStartPercentage) / (1f - _cracksStartPercentage)) * _cracksMaxValue;
		_cracksMaterialController.SetMaterialProperty(MaterialProperty.MaskXScale, value);
	}

	[Client]
	private void InitializeVisuals()
	{
		if (!NetworkClient.active)
		{
			Debug.LogWarning("[Client] function 'System.Void CapturePoint::InitializeVisuals()' called on server");
			return;
		}
		_sirensContainer.SetActive(false);
		InitializeProgressBar();
	}

	[Client]
	private void InitializeProgressBar()
	{
		if (!NetworkClient.active)
		{
			Debug.LogWarning("[Client] function 'System.Void CapturePoint::InitializeProgressBar()' called on server");
			return;
		}
		// The bar is parented under the UI canvas and follows this transform, and it stays hidden
		// until the occupying or contested visuals show it.
		_capturePointProgressBar = UnityEngine.Object.Instantiate(_progressBarUiPrefab);
		_capturePointProgressBar.transform.SetParent(MonoSingleton<GameUIManager>.instance.UnitCanvasContainer, false);
		_capturePointProgressBar.SetFollowTarget(base.transform);
		SetProgressBarVisiblity(false);
	}

	[Client]
	public override void OnStartClient()
	{
		if (!NetworkClient.active)
		{
			Debug.LogWarning("[Client] function 'System.Void CapturePoint::OnStartClient()' called on server");
			return;
		}
		base.OnStartClient();
		// Applies the sync-var state received at spawn; this runs before InitializeVisuals, so the
		// progress-bar calls made inside these hooks return early because the bar does not exist
		// yet.
		OnIsContestedSyncVarChanged(_isContestedSyncVar);
		OnIsMonsterOnPointSyncVarChanged(_isMonsterOnPointSyncVar);
		InitializeVisuals();
		// On the client, the point is registered with the manager unless the spawn state already
		// shows monsters occupying it.
		if (_capturePointState != CapturePointState.MonsterOccupying)
		{
			MonoSingleton<CapturePointManager>.instance.RegisterCapturePoint(this);
		}
	}

	private void OnDestroy()
	{
		// The bar is not a child of this object, so it must be destroyed explicitly.
		if (_capturePointProgressBar != null)
		{
			UnityEngine.Object.Destroy(_capturePointProgressBar.gameObject);
		}
	}
}
