/*
 * Puts the owning unit into artillery mode on activation. Each tick checks whether
 * _artilleryModeTime of active time has just passed; if so, it leaves artillery mode and
 * deactivates client effects.
 */
using Assets.Scripts.Abilities;
using Assets.Scripts.Networking.V2.Player;
using UnityEngine;

public class EnterArtilleryModeAbility : BaseAbility
{
	#region Editor Properties

	[SerializeField]
	private float _artilleryModeTime = 5f;

	#endregion Editor Properties

	protected override void ActivateLogic(bool isFirstExecution, PlayerInputCommandInput input)
	{
		OwningBaseUnit.ArtilleryController.SetArtilleryMode(true);
	}

	protected override void InternalTick(bool isFirstExecution)
	{
		base.InternalTick(isFirstExecution);

		TryExitArtilleryMode();
	}

	private void TryExitArtilleryMode()
	{
		// True only on the tick that crosses the threshold, so exiting happens once.
		if (!DidActiveTimeJustPassed(_artilleryModeTime))
		{
			return;
		}

		OwningBaseUnit.ArtilleryController.SetArtilleryMode(false);
		// Called directly because leaving artillery mode is timed here rather than by the base
		// deactivation.
		DeactivateClientEffects();
	}

	protected override void ActivateClientEffects(PlayerInputCommandInput input)
	{
	}
}
