/*
 * Free chest button, showing up to two stacked chests. The chest amount alone decides
 * claimability, the tint of each chest, and whether the call-to-action shows a second chest.
 * Opening a chest or reprocessing feeds the server's new amount and time back through Setup, and
 * each state change registers a free chest notification event.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Networking.Meta.Objects.Chests;
using Assets.Scripts.Networking.Meta.Responses;
using Assets.Scripts.Networking.Meta.Types;
using Assets.Scripts.Notifications.Events;
using Assets.Scripts.Types;
using Assets.Scripts.Utils;
using UnityEngine;
using UnityEngine.UI;
using GameServerComms = MideRel.ServerComms.GameServerComms;

namespace Assets.Scripts.Lobby.Chest_Buttons
{
    public class FreeChestButton : BaseDailyChestButton<FreeChestData>
    {
        [SerializeField]
        [Tooltip("Image for the chest in the back")]
        protected Image ChestInBack;

        [SerializeField]
        [Tooltip("Image for the chest in the front")]
        protected Image ChestInFront;

        private int _freeChestAmount;
        private ChestType _chestType;

        /// <summary>
        /// Any positive amount makes the button claimable, even while a time until the next chest
        /// is reported.
        /// </summary>
        protected override bool IsAvailableForClaim { get { return _freeChestAmount > 0; } }
        protected override ChestType ChestType { get { return ChestType.Free; } }

        protected override void InternalSetup(FreeChestData chestData)
        {
            _freeChestAmount = chestData.Amount;
        }

        protected override void PostButtonStateChanged()
        {
            base.PostButtonStateChanged();
            NotificationManager.RegisterNotificationEvent(new FreeChestNotificationEvent(_freeChestAmount, TimeUntilNextChest));
        }

        protected override void TryClaimChest()
        {
            // Ignored unless the chest is claimable and no free chest request is already pending.
            if (DailyChestStateType != DailyChestStateType.Available || IsAwaitingResponse)
                return;

            IsAwaitingResponse = true;
            MetaServerWrapper.OpenFreeChest(OpenFreeChestCallback);
        }

        protected override void SetupCallToAction()
        {
            // A second light and glow appear only for two or more chests.
            _ChestCallToActionView.Setup(ChestType, _freeChestAmount > 1);
        }

        private void OpenFreeChestCallback(GameServerComms.Response<OpenFreeChestResponse> response)
        {
            // Cleared before the result is checked, so a failed request still allows a new click.
            IsAwaitingResponse = false;
            if (!response.IsOk || !response.ResponseData.IsOk)
                return;

            LobbyUiManager.instance.ShowChestUnlock(response.ResponseData.ChestData);
            PlayerMetaStateClientManager.UpdateFreeChestData(response.ResponseData.FreeChests, response.ResponseData.TimeUntilNextFreeChest);
            Setup(new FreeChestData { Amount = response.ResponseData.FreeChests, NextChest = response.ResponseData.TimeUntilNextFreeChest });
        }

        protected override void OnReprocessChests(GameServerComms.Response<ReprocessChestsResponse> response)
        {
            // Unlike the other chest buttons, a failed reprocess response is logged here.
            if (!response.IsOk || !response.ResponseData.IsOk)
            {
                Debug.LogError("OnReprocessedFreeChests, response not valid");
                return;
            }

            if (response.ResponseData.FreeChest == null)
            {
                Debug.LogError("OnReprocessedFreeChests, FreeChestData is NULL");
                return;
            }

            Setup(response.ResponseData.FreeChest);
        }

        protected override void UpdateChestsImages()
        {
            // Replaces the base tint, so ChestImage is not tinted for this button. For example, 1
            // chest lights the front chest and dims the back one, and 2 chests light both.
            ChestInFront.color = _freeChestAmount >= 1 ? _chestAvailableColor : _chestUnavailableColor;
            ChestInBack.color = _freeChestAmount >= 2 ? _chestAvailableColor : _chestUnavailableColor;

            // More than two chests still lights both images. Only an error is logged.
            if(_freeChestAmount > 2)
            {
                Debug.LogError("More then two free chests");                
            }
        }

        protected override void InternalOnDestroy()
        {   
        }
    }
}
