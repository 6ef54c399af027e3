/*
 * Puts a unit's ArtilleryController into artillery mode once its abilities are registered and one
 * of them carries an IArtilleryWeapon component. On a client, FlagAsPlayerOwnedUnit runs the check
 * at once if abilities are already synced and otherwise waits for AllAbilitiesRegistered; on the
 * server, the same wait is set up in OnStartServerWithPlayerController.
 */
using Assets.Scripts.Abilities;
using Beebyte.Obfuscator;
using CobraNewtonsoft.Json;
using UnityEngine;

// ReSharper disable once CheckNamespace
[Skip]
[JsonObject(MemberSerialization.OptIn)]
public class Artillery : BaseUnit
{
	#region public methods and properties
	public override void FlagAsPlayerOwnedUnit()
	{
		base.FlagAsPlayerOwnedUnit();

		// Client-only code
		if (WelrenexNetworkManager.IsServer)
			return;
		
		if (Abilities.AreAbilitiesSynced())
		{
			OnAllAbilitiesRegistered();
		} else
		{
			Abilities.AllAbilitiesRegistered += OnAllAbilitiesRegistered;
		}
	}

	#endregion

	private void TrySetArtilleryMode()
	{
		// The callback runs for each registered ability; any ability with at least one
		// IArtilleryWeapon among its children turns the mode on, and nothing here turns it off.
		Abilities.AbilityRegisteredHandler(delegate(BaseAbility ability, int i)
		{
			var projectileWeaponAbility =
				ability.GetComponentsInChildren<IArtilleryWeapon>();

			if (projectileWeaponAbility == null || projectileWeaponAbility.Length == 0)
				return;

			ArtilleryController.SetArtilleryMode(true);
		});
	}

	protected override void OnStartServerWithPlayerController()
	{
		base.OnStartServerWithPlayerController();
		Abilities.AllAbilitiesRegistered += OnAllAbilitiesRegistered;
	}

	private void OnAllAbilitiesRegistered()
	{
		TrySetArtilleryMode();
	}
}
