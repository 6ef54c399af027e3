/*
 * Client side of unit selection for the local player. OnStartLocalPlayer registers handlers for
 * the server's show-selection and game-starting messages. When this instance is not also the
 * server, each handler subtracts network delay from the countdown before passing the message to UI
 * managers. The player's choices go back to the server through the owning proxy's commands.
 * SelectUnit also records the choice and raises SelectedUnit for local listeners.
 */
using Assets.Scripts.Messages;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Units;
using Assets.Scripts.Utils;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Player
{
    /// <summary>
    /// This should only exist on the player's client
    /// Attach this script to the player's networked game object
    /// </summary>
    [RequireComponent(typeof(PlayerControllerClient))]
    public class UnitSelectionControllerClient : BaseUnitSelectionController
    {
        public event Action UnitSelectionScreenShown;

        public bool IsShowingUnitSelection { get; set; }
        public bool IsMonsterSelection { get; private set; }
        public bool IsAutoSelect { get; private set; }

        public UnitEquippedItems LastChosenUnitData { get; protected set; }

        public event Action<UnitType> SelectedUnit;

        private void ShowUnitSelection(ShowUnitSelectionScreenMessage showUnitSelectionScreenMessage)
        {
            UnitSelectionScreenShown.SafeInvoke(true);
            // IsAutoSelect stays true until SelectUnit runs, showing that the player has not
            // picked yet.
            IsAutoSelect = true;
            IsShowingUnitSelection = true;
            IsMonsterSelection = showUnitSelectionScreenMessage.IsMonsterSelection;
            Debug.Log("Received show screen request on client");

            // On a host the message never crossed the network, so only remote clients shorten the
            // duration by the transit delay.
            if (!isServer)
            {
                showUnitSelectionScreenMessage.ScreenDuration -=
                    NetworkUtil.GetDelay(connectionToServer, showUnitSelectionScreenMessage.ServerTimestamp);
            }
            // The delay-corrected duration is what the top bar saves.
            MonoSingleton<MetaTopBarUIManager>.instance.SavePreGameTime(showUnitSelectionScreenMessage.ScreenDuration);

            StartCoroutine(DelayedShowUnitSelection(showUnitSelectionScreenMessage));
        }

        private IEnumerator DelayedShowUnitSelection(ShowUnitSelectionScreenMessage showUnitSelectionScreenMessage)
        {
            // Yields a single frame, so the armory screen opens on the next frame rather than
            // inside the network handler.
            yield return null;
            Lobby.Armory.ArmoryUiManager.instance.ShowUnitSelection(showUnitSelectionScreenMessage);
        }

        public void SelectUnit(UnitType type, UnitEquippedItems unitEquippedItems)
        {
            if (unitEquippedItems == null)
            {
                // Without equipment, the unit is sent with a one-slot ability array left at its
                // default value.
                unitEquippedItems = new UnitEquippedItems(type, new Types.AbilityType[1]);
            }

            IsAutoSelect = false;
            LastChosenUnitData = unitEquippedItems;
            SelectedUnit.SafeInvoke(type);
            // The server validates the selection; the local record and event above happen before
            // any reply.
            PlayerController.OwningProxy.CallCmdSendSelection(type, unitEquippedItems.AbilitiesAsBytes);
        }

        public void OverrideSelectedUnit(UnitType type, UnitEquippedItems unitEquippedItems)
        {
            if (unitEquippedItems == null)
            {
                unitEquippedItems = new UnitEquippedItems(type, new Types.AbilityType[1]);
            }
            // Unlike SelectUnit, this neither records the choice nor raises SelectedUnit; it only
            // sends the override command.
            PlayerController.OwningProxy.CallCmdOverrideSelection(type, unitEquippedItems.AbilitiesAsBytes);
        }

        public override void OnStartLocalPlayer()
        {
            // Handlers are registered on the server connection only for the local player's
            // instance.
            connectionToServer.RegisterHandler((short)NetworkMessageType.UnitSelectionStarted, (delegate (NetworkMessage msg)
            {
                ShowUnitSelection(msg.ReadMessage<ShowUnitSelectionScreenMessage>());
            }));

            // GameStartingMessage arrives under the UnitSelection message type, matching what the
            // server sends.
            connectionToServer.RegisterHandler((short)NetworkMessageType.UnitSelection, (delegate (NetworkMessage msg)
            {
                ShowGameStarting(msg.ReadMessage<GameStartingMessage>());
            }));
        }

        private void ShowGameStarting(GameStartingMessage message)
        {
            if (!isServer)
            {
                // The same transit-delay correction as the selection countdown, applied only on
                // remote clients.
                message.Time -=
                    NetworkUtil.GetDelay(connectionToServer, message.ServerTimestamp);
            }
            StartingGameUIController.instance.ShowGameStarting(message);
        }

        public void SetMonsterOverride()
        {
            PlayerController.OwningProxy.CallCmdSetMonsterOverride();
        }

        void OnDestroy()
        {
            // Clearing the events drops every subscriber when this object is destroyed.
            SelectedUnit = null;
            UnitSelectionScreenShown = null;
        }
    }
}
