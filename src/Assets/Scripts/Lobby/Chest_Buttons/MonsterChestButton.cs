/*
 * Monster chest button, where any recorded win makes the chest claimable. Beyond the base visuals,
 * it shows a lock image only when the chest is neither claimable nor counting down. Opening or
 * reprocessing passes the new wins and time back through Setup, and each state change registers a
 * monster chest notification event with the state and the remaining time.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Networking.Meta.Objects.Chests;
using Assets.Scripts.Networking.Meta.Responses;
using Assets.Scripts.Networking.Meta.Types;
using Assets.Scripts.Notifications.Events;
using Assets.Scripts.Types;
using UnityEngine;
using GameServerComms = MideRel.ServerComms.GameServerComms;

namespace Assets.Scripts.Lobby.Chest_Buttons
{
    public class MonsterChestButton : BaseDailyChestButton<MonsterChestData>
    {
        [SerializeField]
        [Tooltip("A lock image to show when timer is running")]
        private GameObject _lockImageContainer;
        
        private int _wins;
        private ChestType _chestType;

        protected override bool IsAvailableForClaim { get { return _wins > 0; } }
        protected override ChestType ChestType { get { return ChestType.Monster; } }

        protected override void InternalSetup(MonsterChestData chestData)
        {
            _wins = chestData.Wins;
        }

        protected override void PostButtonStateChanged()
        {
            base.PostButtonStateChanged();
            NotificationManager.RegisterNotificationEvent(new MonsterChestNotificationEvent(DailyChestStateType, TimeUntilNextChest));
        }

        protected override void TryClaimChest()
        {
            // Ignored unless the chest is claimable and no monster request is already pending.
            if (DailyChestStateType != DailyChestStateType.Available || IsAwaitingResponse)
                return;

            IsAwaitingResponse = true;
            MetaServerWrapper.OpenMonsterChest(OpenMonsterChestCallback);
        }

        private void OpenMonsterChestCallback(GameServerComms.Response<OpenMonsterChestResponse> response)
        {
            // Cleared before the result is checked, so a failed request still allows a new click.
            IsAwaitingResponse = false;
            if (!response.IsOk || !response.ResponseData.IsOk)
                return;

            LobbyUiManager.instance.ShowChestUnlock(response.ResponseData.ChestData);
            PlayerMetaStateClientManager.UpdateMonsterChestData(response.ResponseData.Wins, response.ResponseData.NextChest);
            // Rebuilds the button from the reply's wins and next-chest time, which picks the new
            // state and redraws.
            Setup(new MonsterChestData { Wins = response.ResponseData.Wins, NextChest = response.ResponseData.NextChest });
        }

        protected override void UpdateVisuals()
        {
            base.UpdateVisuals();
            // Runs after the base visuals, from PostButtonStateChanged, so it sees the state and
            // Timer that were just set.
            SetLockSpriteVisibility();
        }

        protected override void UpdateChestsImages()
        {
            base.UpdateChestsImages();
            ChestImage.sprite = SpriteManager.instance.GetChestImage(ChestType.Monster);
        }

        protected override void OnReprocessChests(GameServerComms.Response<ReprocessChestsResponse> response)
        {
            if (!response.IsOk || !response.ResponseData.IsOk)
                return;

            // A successful reply without monster data is logged and leaves the button as it is.
            if (response.ResponseData.MonsterChest == null)
            {
                Debug.LogError("OnReprocessedFreeChests, MonsterChestData is NULL");
                return;
            }

            Setup(response.ResponseData.MonsterChest);
        }

        private void SetLockSpriteVisibility()
        {
            // Right after a countdown completes, the Timer is null and the state is Available. If
            // the wins are still zero, the lock shows until the reprocess reply calls Setup again.
            _lockImageContainer.SetActive(!IsTimerRunning && !IsAvailableForClaim);
        }

        protected override void InternalOnDestroy()
        {
        }
    }
}
