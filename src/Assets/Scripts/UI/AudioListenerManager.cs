/*
 * Keeps one active audio listener, moving it between this manager's own object, the local player's
 * unit (or its model container), a spectated object and an artillery crosshair. Start hooks the
 * spectating and local-spawn events, and each local spawn then hooks that unit's abilities,
 * destroy and artillery-mode events. SetUnitAudioListener is where unit listeners are added and
 * removed: it destroys the previous unit and crosshair listeners, then either re-enables the
 * manager's listener when there is no target or disables it and adds a fresh listener to the
 * target.
 */
using Assets.Scripts.Abilities;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Spectating;
using UnityEngine;

[RequireComponent(typeof(AudioListener))]
public class AudioListenerManager : MonoSingleton<AudioListenerManager>
{
	/// <summary>
	/// Added to an artillery weapon's crosshair when such an ability registers, disabled until
	/// artillery mode is switched on.
	/// </summary>
	private AudioListener _crosshairAudioListener;
	private AudioListener _managerAudioListener;
	private AudioListener _unitAudioListener;

	protected override void InternalInit()
	{

	}

	void Start()
	{
		// RequireComponent guarantees this listener exists; it is the fallback whenever no unit or
		// spectated object holds one.
		_managerAudioListener = GetComponent<AudioListener>();
		SpectatingManager.StartSpectating += OnStartSpectating;
		PlayerControllerClient.LocalUnitSpawned += OnLocalUnitSpawned;
	}

	private void OnStartSpectating(GameObject spectatedGameObject)
	{
		SetUnitAudioListener(spectatedGameObject);
	}

	private void SetUnitAudioListener(GameObject toSet)
	{
		// destroy unit related stuff
		if (_unitAudioListener)
		{
			// The crosshair listener is only torn down together with an existing unit listener,
			// since it belongs to that unit's weapon.
			Destroy(_unitAudioListener);
			_unitAudioListener = null;
			if (_crosshairAudioListener)
			{
				Destroy(_crosshairAudioListener);
				_crosshairAudioListener = null;
			}
		}

		if (toSet == null || !toSet)
		{
			if (_managerAudioListener && _managerAudioListener)
			{
				_managerAudioListener.enabled = true;
			}

			_unitAudioListener = null;
			return;
		}

		if (_managerAudioListener && _managerAudioListener)
		{
			_managerAudioListener.enabled = false;
		}

		// The manager's listener was just disabled, so this new one is the only enabled listener
		// unless a crosshair listener is later switched on.
		_unitAudioListener = toSet.AddComponent<AudioListener>();
	}

	private void OnLocalUnitSpawned()
	{
		BaseUnit localUnit = PlayerControllerClient.Me.Unit;
		localUnit.Abilities.AbilityRegisteredHandler(LocalUnitAbilityRegistered);
		localUnit.Damageable.Died += OnLocalUnitDied;
		localUnit.Destroyed += OnLocalUnitDestroyed;
		localUnit.ArtilleryController.ArtilleryModeSet += OnLocalUnitArtilleryModeSet;

		// Prefers the model container so the listener follows the visible model; falls back to the
		// unit's root object.
		if (localUnit.VisualController.ModelContainer != null)
		{
			SetUnitAudioListener(localUnit.VisualController.ModelContainer.gameObject);
		}
		else
		{
			SetUnitAudioListener(localUnit.gameObject);
		}
	}



	private void OnLocalUnitArtilleryModeSet(bool isArtilleryMode)
	{
		// while in artillery, the crosshair has the listener and the unit doesn't
		if (_crosshairAudioListener == null)
		{
			return;
		}

		_crosshairAudioListener.enabled = isArtilleryMode;
		if (_unitAudioListener != null)
		{
			_unitAudioListener.enabled = !isArtilleryMode;
		}
	}

	private void LocalUnitAbilityRegistered(BaseAbility baseAbility, int i)
	{
		var weapon = baseAbility.GetComponentInChildren<IArtilleryWeapon>();

		if (weapon == null || weapon.ArtilleryCrosshair == null)
		{
			return;
		}
		// the crosshair gets its own listener since it might get teleported away
		_crosshairAudioListener = weapon.ArtilleryCrosshair.gameObject.AddComponent<AudioListener>();
		// disable it
		_crosshairAudioListener.enabled = false;
	}

	private void OnLocalUnitDestroyed(float timePlayed)
	{
		// Passing null removes the unit and crosshair listeners and hands listening back to the
		// manager's own listener.
		SetUnitAudioListener(null);
	}

	private void OnLocalUnitDied(Damageable damageable)
	{

	}

	protected override void InternalOnDestroy()
	{
		SpectatingManager.StartSpectating -= OnStartSpectating;
		PlayerControllerClient.LocalUnitSpawned -= OnLocalUnitSpawned;
	}
}
