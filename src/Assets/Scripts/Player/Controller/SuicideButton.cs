/*
 * Shows or hides a button that asks the server to change the local player's unit, driven by static
 * events from the local player controller and by unit selection events, and gated by a display
 * flag set from outside. Awake subscribes and starts hidden. Once the local controller is
 * assigned, selection events are hooked too, and OnDestroy removes these subscriptions.
 */
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Units;
using Assets.Scripts.Utils;
using UnityEngine;

// ReSharper disable once CheckNamespace
public class SuicideButton : MonoBehaviour
{
    private bool _shouldDisplay = true;

    private void Awake()
    {
        PlayerControllerClient.LocalUnitSpawned += PlayerControllerClientOnLocalUnitSpawned;
        PlayerControllerClient.LocalPlayerControllerAssigned += OnLocalPlayerControllerAssigned;
        // The handlers are plain delegates, so they still run while this object is inactive and
        // can reactivate it.
        InternalSetActive(false);
    }

    private void OnLocalPlayerControllerAssigned()
    {
        PlayerControllerClient.Me.UnitSelectionControllerClient.SelectedUnit += OnSelectedUnit;
    }

    private void OnSelectedUnit(UnitType unitType)
    {
        InternalSetActive(unitType.IsArmyUnitType());
    }

    private void OnDestroy()
    {
        PlayerControllerClient.LocalUnitSpawned -= PlayerControllerClientOnLocalUnitSpawned;
        PlayerControllerClient.LocalPlayerControllerAssigned -= OnLocalPlayerControllerAssigned;
        if (PlayerControllerClient.Me != null)
        {
            PlayerControllerClient.Me.UnitSelectionControllerClient.SelectedUnit -= OnSelectedUnit;
        }
    }

    private void PlayerControllerClientOnLocalUnitSpawned()
    {
        // Hidden when the spawned local unit is a monster type, and shown for any other type.
        InternalSetActive(!PlayerControllerClient.Me.Unit.Type.IsMonsterUnitType());
    }

    private void InternalSetActive(bool isActive)
    {
        // Both conditions must hold, so while _shouldDisplay is false every event keeps the button
        // hidden.
        gameObject.SetActive(isActive && _shouldDisplay);
    }

    public void SetShouldDisplay(bool shouldDisplay)
    {
        _shouldDisplay = shouldDisplay;
        // Passing true activates the button at once, without checking the current unit type.
        InternalSetActive(_shouldDisplay);
    }

    public void Clicked()
    {
        // && binds tighter than ||, so the last two conditions form one clause: it returns when a
        // chosen unit exists and that unit is a monster type.
        if (!WelrenexNetworkManager .IsClient || PlayerControllerClient.Me == null 
            || PlayerControllerClient.Me.UnitSelectionControllerClient == null
            || PlayerControllerClient.Me.UnitSelectionControllerClient.LastChosenUnitData != null && 
            PlayerControllerClient.Me.UnitSelectionControllerClient.LastChosenUnitData.UnitType.IsMonsterUnitType())
        {
            return;
        }

        PlayerControllerClient.Me.ServerController.OwningProxy.CallCmdChangeUnit();
    }
}
