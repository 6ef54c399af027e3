/*
 * Runs a singleton overlay that shows either a plain connecting message or a pending squad invite.
 * The static Show methods do their work through SceneUtil.EnsureScenesLoadAdditiveBeforeAction
 * before touching the instance. The invite view subscribes to realtime messages, starts a
 * once-per-second countdown and offers a cancel button. A reject, error, successful cancel or
 * expired countdown closes the canvas, and Close undoes both the subscription and the timer.
 */
using System;
using Assets.Scripts.Lobby.Popups;
using Assets.Scripts.Lobby.Popups.Requests;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Responses;
using Assets.Scripts.Social;
using Assets.Scripts.Social.Data;
using Assets.Scripts.Social.Data.Types;
using Assets.Scripts.UI;
using Assets.Scripts.Utils;
using MideRel.ServerComms.GameServerComms;
using RSG;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Lobby
{
    public class WaitingCanvas : MonoSingleton<WaitingCanvas>
    {
        [SerializeField]
        private TextAdapter _waitingText;
        [SerializeField]
        [Header("Messages")]
        private string _connectingMessage = "CONNECTING";

        [SerializeField]
        private string _squadInviteWaitMessage = "Waiting for friend to respond";
        [SerializeField]
        private string _squadCreatedMessage = "Squad created, joining game!";
        [SerializeField]
        private string _cancelClickedMessage = "Attempting to cancel invite";

        [SerializeField]
        private TextAdapter _countdownText;
        [SerializeField]
        private Button _cancelSquadInviteButton;

        private string _invitedFriendId;
        private int _remainingTime;

        /// <summary>
        /// The promise resolves inside the callback, after the message is on screen, so callers can
        /// chain work that needs the canvas visible.
        /// </summary>
        public static IPromise ShowConnectingMessage()
        {
            var promise = new Promise();
            SceneUtil.EnsureScenesLoadAdditiveBeforeAction(() =>
            {
                MonoSingleton<WaitingCanvas>.instance.ShowConnectingMessageInternal();
                promise.Resolve();
            }, new[] { 10 });
            return promise;
        }

        private void ShowConnectingMessageInternal()
        {
            // The same canvas serves the invite view, so its countdown and cancel button are
            // hidden here.
            _countdownText.gameObject.SetActive(false);
            _cancelSquadInviteButton.gameObject.SetActive(false);
            _waitingText.text = _connectingMessage;
            gameObject.SetActive(true);
        }

        public static void ShowWaitingForSquadInvite(string invitedFriendId, int timeout)
        {
            SceneUtil.EnsureScenesLoadAdditiveBeforeAction(() =>
            {
                MonoSingleton<WaitingCanvas>.instance.ShowWaitingForSquadInviteInternal(invitedFriendId, timeout);
            }, new[] { 10 });
        }

        private void ShowWaitingForSquadInviteInternal(string invitedFriendId, int timeout)
        {
            // Close and InternalOnDestroy remove this handler, so each invite view should end in
            // Close to keep the static event from holding it.
            RealtimeMessageManager.RealtimeMessageReceived += OnRealtimeMessageReceived;
            _invitedFriendId = invitedFriendId;


            _countdownText.gameObject.SetActive(true);
            _cancelSquadInviteButton.gameObject.SetActive(true);
            _waitingText.text = _squadInviteWaitMessage;
            _remainingTime = timeout;
            _countdownText.text = _remainingTime.ToString();
            // Unity finds the method by its name string, so renaming TickTimer stops the countdown
            // without an error. The first tick comes one second after this call, then one every
            // second.
            InvokeRepeating("TickTimer", 1, 1);

            gameObject.SetActive(true);
        }

        /// <summary>
        /// The counter is shown down to 0, and the canvas closes on the tick after. With a timeout
        /// of 3 the display reads 3, 2, 1, 0, and the fourth tick closes it about four seconds
        /// after showing.
        /// </summary>
        private void TickTimer()
        {
            _remainingTime--;
            if (_remainingTime < 0)
            {
                Close();
                return;
            }

            _countdownText.text = _remainingTime.ToString();
        }

        private void OnRealtimeMessageReceived(RealtimeMessage realtimeMessage)
        {
            // Message types other than Error and Squad are ignored.
            switch (realtimeMessage.Type)
            {
                case RealtimeMessageType.Error:
                    HandleRealtimeError(realtimeMessage.Error);
                    break;
                case RealtimeMessageType.Squad:
                    HandleRealtimeSquadMessage(realtimeMessage.SquadMessage);
                    break;
            }
        }

        private void HandleRealtimeSquadMessage(RealtimeSquadData realtimeMessageSquadMessage)
        {
            switch (realtimeMessageSquadMessage.Reason)
            {
                // On accept the canvas stays open with the created message, and the countdown and
                // cancel button are hidden.
                case RealtimeSquadDataType.Accept:
                    _countdownText.gameObject.SetActive(false);
                    _cancelSquadInviteButton.gameObject.SetActive(false);
                    _waitingText.text = _squadCreatedMessage;
                    break;
                case RealtimeSquadDataType.Reject:
                    PopupManager.ShowPopup(
                        new BasicTextPopupRequest("Friend rejected squad",
                        "Your friend rejected joining your squad",
                        PopupButtonType.Confirm,
                        "SquadRequestRejected"));
                    Close();
                    break;
                // Any other squad reason, Cancel included, throws from inside the realtime event
                // handler.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void HandleRealtimeError(RealtimeError realtimeMessageError)
        {
            string message;

            switch (realtimeMessageError.Reason)
            {
                case RealtimeErrorType.SquadError:
                    message = "Failed to create squad, please try again later";
                    break;
                case RealtimeErrorType.Timeout:
                    message = "Your friend did not respond to the friend request";
                    break;
                // Error reasons other than these two throw before any popup is shown or the canvas
                // is closed.
                default:
                    throw new ArgumentOutOfRangeException();
            }

            PopupManager.ShowPopup(
                        new BasicTextPopupRequest("Squad request failed",
                        message,
                        PopupButtonType.Confirm,
                        "SquadRequestFailed"));
            Close();
        }

        public void OnClickedCancelSquadInvite()
        {
            // Hiding the button blocks repeated cancel requests while this one is pending. The
            // third argument is the negation of the shared GameLiftEnabled setting.
            _waitingText.text = _cancelClickedMessage;
            _cancelSquadInviteButton.gameObject.SetActive(false);
            MetaServerWrapper.HandleSquadRequest(_invitedFriendId, RealtimeSquadDataType.Cancel, !StaticConfigurationManager.SharedConfiguration.GameLiftEnabled,
                CancelSquadInviteCallback);
        }

        private void CancelSquadInviteCallback(Response<JoinFriendResponse> response)
        {
            // On a failed response the canvas stays open with the cancelling message and no cancel
            // button. The countdown or a realtime message can still close it.
            if (!response.IsOk)
            {
                return;
            }

            Close();
        }

        protected override void InternalInit()
        {
            // The canvas starts hidden until one of the Show methods activates it.
            gameObject.SetActive(false);
        }

        protected override void InternalOnDestroy()
        {
            // Unsubscribing from the static event stops later messages from reaching the destroyed
            // instance.
            CancelInvoke();
            RealtimeMessageManager.RealtimeMessageReceived -= OnRealtimeMessageReceived;
        }

        public void Close()
        {
            RealtimeMessageManager.RealtimeMessageReceived -= OnRealtimeMessageReceived;
            CancelInvoke();
            gameObject.SetActive(false);
        }
    }
}
