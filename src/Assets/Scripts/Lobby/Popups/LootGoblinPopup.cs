/*
 * Lets the player claim a loot goblin chest from a singleton panel that starts hidden. A click
 * sends one open-chest request to the meta server, and a flag ignores further clicks until the
 * reply arrives. On a failed reply the callback logs an error and leaves the panel open. On
 * success it hides the panel, marks the returned chest as a loot goblin chest and passes it to the
 * lobby's chest unlock display.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Types;
using Assets.Scripts.Utils;
using MideRel.ServerComms.GameServerComms;
using RSG;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Lobby.Popups
{
    public class LootGoblinPopup : MonoSingleton<LootGoblinPopup>
    {
        private bool isWaitingForCallback;

        protected override void InternalInit()
        {
            gameObject.SetActive(false);
        }

        protected override void InternalOnDestroy()
        {
        }

        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        public void OnButtonClicked()
        {
            // Drops clicks while a request is pending, so one click sends only one request.
            if (isWaitingForCallback)
            {
                return;
            }

            MetaServerWrapper.OpenLootGoblinChest(OpenChestCallback);
            isWaitingForCallback = true;
        }

        private void OpenChestCallback(Response<Networking.Meta.Responses.OpenChestResponse> response)
        {
            // Cleared before the result check, so a failed reply lets the player click again.
            isWaitingForCallback = false;

            if (!response.IsOk || !response.ResponseData.IsOk)
            {
                Debug.LogError("OpenChestCallback response was bad for loot goblin chest");
                return;
            }

            Hide();

            // The returned chest data is overwritten with the loot goblin type before it is
            // displayed.
            response.ResponseData.ChestData.Type = ChestType.LootGoblin;

            LobbyUiManager.instance.ShowChestUnlock(response.ResponseData.ChestData);
        }
    }
}
