/*
 * Crown chest button. Claimability comes from the player state's star chest flag, not from the
 * point count. Progress shows as a row of bar segments and as a points-over-maximum label. A hand
 * pointer appears until the player has opened a crown chest once, which is tracked in PlayerPrefs.
 * Each state change also registers a crown notification event carrying the state and the remaining
 * time.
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
using GameServerComms = MideRel.ServerComms.GameServerComms;

namespace Assets.Scripts.Lobby.Chest_Buttons
{
    public class CrownChestButton : BaseDailyChestButton<CrownChestData>
    {
        [SerializeField]
        private GameObject _progressBarContainer;
        
        [SerializeField]
        [Tooltip("Progress bar image for crown chest")]
        protected UnityEngine.UI.Image[] ProgressionBars;

        [SerializeField]
        [Tooltip("Hand Pointer Animator")]
        private Animator _animatedHandPointer;

        private const string RECEIVED_CROWN_CHEST_AT_LEAST_ONCE = "recivedCrownChestAtLeastOnce";

        private int _pointAmount;
        private ChestType _chestType;

        protected override bool IsAvailableForClaim { get { return PlayerMetaStateClientManager.HasStarChest; } }
        protected override ChestType ChestType { get { return ChestType.Crown; } }

        protected override void InternalSetup(CrownChestData chestData)
        {
            _pointAmount = chestData.Points;
        }

        protected override void OnEnableInternal()
        {
            TryAddHandPointer();
        }

        private void TryAddHandPointer()
        {
            // The pointer appears only while a chest can be claimed and the first-open flag has
            // never been set. If no animator is assigned, the pointer is skipped.
            if (IsAvailableForClaim && !PlayerPrefUtil.GetBoolean(RECEIVED_CROWN_CHEST_AT_LEAST_ONCE))
            {
                if (_animatedHandPointer == null)
                    return;

                _animatedHandPointer.gameObject.SetActive(true);
                _animatedHandPointer.TrySetTrigger(AnimatorConsts.AnimatorParameterName.HandpointerClick);
            }
        }

        protected override void PostButtonStateChanged()
        {            
            base.PostButtonStateChanged();
            NotificationManager.RegisterNotificationEvent(new MutationChestNotificationEvent(DailyChestStateType, TimeUntilNextChest));
        }

        protected override void UpdateVisuals()
        {
            base.UpdateVisuals();
            UpdateFillBar();
        }

        protected override void SetNeedMorePointsState()
        {
            Button.interactable = false;
            // The label shows progress toward the maximum in the login client variables. For
            // example, 3 points with a maximum of 10 reads 3/10.
            ButtonText.text = string.Format("{0}/{1}", _pointAmount, MetaServerWrapper.LoginResponse.ClientVariables.CrownChestMaxPoints);
            ChestImage.color = new Color(1, 1, 1, 0.2f);
            SetTextsVisibility(false);
        }

        protected override void TryClaimChest()
        {
            // Ignored unless the chest is claimable and no crown request is already pending.
            if (DailyChestStateType != DailyChestStateType.Available || IsAwaitingResponse)
                return;

            IsAwaitingResponse = true;
            MetaServerWrapper.OpenCrownChest(OnOpenCrownChestCallback);
        }

        private void OnOpenCrownChestCallback(GameServerComms.Response<OpenCrownChestResponse> response)
        {
            // Cleared before the result is checked, so a failed request still allows a new click.
            IsAwaitingResponse = false;
            if (!response.IsOk || !response.ResponseData.IsOk)
                return;

            if (!PlayerPrefUtil.GetBoolean(RECEIVED_CROWN_CHEST_AT_LEAST_ONCE))
            {
                PlayerPrefUtil.SetBoolean(RECEIVED_CROWN_CHEST_AT_LEAST_ONCE, true);
                if (_animatedHandPointer != null)
                _animatedHandPointer.gameObject.SetActive(false);                
            }

            LobbyUiManager.instance.ShowChestUnlock(response.ResponseData.ChestData);
            PlayerMetaStateClientManager.UpdateCrownChestData(response.ResponseData.Points, response.ResponseData.NextChest);
            // Rebuilds the button from the server reply. This is the same path as reprocessing, so
            // the state and visuals follow the new points and NextChest.
            Setup(new CrownChestData { Points = response.ResponseData.Points, NextChest = response.ResponseData.NextChest });
        }

        protected override void OnReprocessChests(GameServerComms.Response<ReprocessChestsResponse> response)
        {
            if (!response.IsOk || !response.ResponseData.IsOk)
                return;

            // A successful reply without crown data is logged and leaves the button as it is.
            if (response.ResponseData.CrownChest == null)
            {
                Debug.LogError("OnReprocessedFreeChests, CrownChestData is NULL");
                return;
            }

            Setup(response.ResponseData.CrownChest);
        }

        protected override void UpdateChestsImages()
        {
            base.UpdateChestsImages();
            ChestImage.sprite = SpriteManager.instance.GetChestImage(ChestType.Crown);
        }

        private void UpdateFillBar()
        {
            // While counting down, the bar is hidden. Otherwise segment i is shown when points
            // exceed i. For example, 3 points on 5 segments shows segments 0 to 2 and hides 3 and
            // 4.
            if (DailyChestStateType == DailyChestStateType.TimerRefresh)
            {
                _progressBarContainer.SetActive(false);
            }
            else
            {
                _progressBarContainer.SetActive(true);
                for (int i = 0; i < ProgressionBars.Length; i++)
                {
                    var progressActive = _pointAmount > i;
                    ProgressionBars[i].gameObject.SetActive(progressActive);
                }
            }
        }

        protected override void InternalOnDestroy()
        {
        }
    }
}
