/*
 * Shows an incoming squad invite as a popup that slides in from the right, counts down and lets
 * the player accept or reject. Show resets the countdown, sets the text and starts the slide-in
 * coroutine, and Update shrinks the time bar each frame and calls Close when time runs out.
 * Accepting may first run a join handshake on the local player controller before sending the
 * accept request, while rejecting sends the reject request, and both replies go to
 * SquadResponseCallback. _isActive is true only between the end of the slide-in and the first
 * response or close, so each showing takes at most one answer.
 */
using Assets.Scripts.Lobby.Popups;
using Assets.Scripts.Lobby.Popups.Requests;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Networking.Meta.Responses;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Social.Data.Types;
using Assets.Scripts.UI;
using Assets.Scripts.Utils;
using MideRel.Extensions;
using MideRel.ServerComms.GameServerComms;
using UnityEngine;
using UnityEngine.UI;

public class InGameSquadInvitePopup : MonoBehaviour
{
    // Exposed
    [Tooltip("Text to display when receiving an invite. MUST have a {0} text for player name!")]
    [TextArea]
    [SerializeField] 
    private string _textFormat = "<color=#edc51d>{0}</color> wants to squad up with you";

    [Tooltip("The amount of time to tween the window in")]
    [Range(0.1f, 2f)]
    [SerializeField]
    private float _tweenTime = 0.5f;

    [SerializeField]
    private TextAdapter _inviteText;

    [SerializeField]
    private Image _timeFillImage;

    [SerializeField]
    private RectTransform _popup;

    [SerializeField]
    private Button[] _buttons;

    // Private
    private string _playerId;

    private bool _isActive;

    /// <summary>
    /// The timeout passed to Show, kept as the denominator of the time bar fraction.
    /// </summary>
    private float _originalRemainingTime;
    private float _remainingTime;

    /// <summary>
    /// Full width of the time bar, captured in Awake and used as its width at the start of the
    /// countdown.
    /// </summary>
    private float _originalTimeFillWidth;

    // Mono
    private void Awake()
    {
        _originalTimeFillWidth = _timeFillImage.rectTransform.rect.width;
    }

    /// <summary>
    /// X offset of the popup's resting position: -90 when DeviceUtil.IsPhoneX is true, else 0. The
    /// hidden position is this offset plus the popup width.
    /// </summary>
    private float _startPosition
    {
        get
        {
            return DeviceUtil.IsPhoneX ? -90f : 0f;
        }
    }

    // API
    public void Show(string playerName, string playerId, float timeout)
    {
        // An invite missing a name or id is dropped with a warning, and the popup is left as it
        // was.
        if (string.IsNullOrEmpty(playerName) || string.IsNullOrEmpty(playerId))
        {
            Debug.LogWarning("Received squad invite without player name or id!");
            return;
        }

        Rect rect = _timeFillImage.rectTransform.rect;
        rect.width = _originalTimeFillWidth;
        // The countdown starts here, so Update, enabled below, is already ticking while the popup
        // slides in.
        _remainingTime = _originalRemainingTime = timeout;

        _playerId = playerId;
        _inviteText.text = string.Format(_textFormat, playerName);

        // Places the popup at its hidden x (popup width plus offset) before activation, so the
        // slide-in starts from there.
        Vector3 position = _popup.position;
        position.x = _popup.rect.width + _startPosition;
        _popup.position = position;

        // Buttons stay unanswerable until AnimatePopup finishes sliding in.
        _isActive = false;
        enabled = true;
        gameObject.SetActive(true);

        // Coroutines can only start on an active GameObject, so the slide-in waits until the
        // object reports active.
        GameObjectExtensions.WaitForGameObjectActive(gameObject).
            Done(() =>
            {
                StartCoroutine(AnimatePopup(true));
            });
    }

    private void SetButtonsEnabled(bool enabled)
    {
        _buttons.ForEach(button =>
        {
            button.interactable = enabled;
        });
    }

    private System.Collections.IEnumerator AnimatePopup(bool isShown)
    {
        // Buttons are off for the whole tween in either direction, and only the show branch turns
        // them back on.
        SetButtonsEnabled(false);

        // Showing slides from width+offset to offset, and hiding does the reverse. For example,
        // width 400 and offset -90 slides in from 310 to -90.
        Vector2 position = _popup.anchoredPosition;
        position.x = isShown ? _popup.rect.width + _startPosition : _startPosition;

        Vector2 targetPosition = position;
        targetPosition.x = !isShown ?  _popup.rect.width + _startPosition : _startPosition;

        yield return FastTween.Tween(position, targetPosition, _tweenTime, (newPosition) =>
        {
            _popup.anchoredPosition = newPosition;
        }, TweenEases.EaseType.linear, null);

        if (isShown)
        {
            SetButtonsEnabled(true);
            _isActive = true;
        }
        else
        {
            // Deactivating after the slide-out stops Update, and Close's activeInHierarchy check
            // then ignores further calls.
            gameObject.SetActive(false);
        }
    }

    private void Update()
    {
        _remainingTime -= Time.deltaTime;
        // Close disables this component, so Update won't call it again while the slide-out runs.
        if (_remainingTime <= 0f)
        {
            Close();
            return;
        }

        Vector2 sizeDelta = _timeFillImage.rectTransform.sizeDelta;
        // Bar width is proportional to the remaining fraction. For example, timeout 10, remaining
        // 2.5 and full width 200 give 50.
        sizeDelta.x = Mathf.Lerp(0f, _originalTimeFillWidth, _remainingTime / _originalRemainingTime);
        _timeFillImage.rectTransform.sizeDelta = sizeDelta;
    }

    public void Close()
    {
        // A popup that is already inactive is left alone, since StartCoroutine can't run on an
        // inactive GameObject.
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        enabled = false;
        _isActive = false;
        StartCoroutine(AnimatePopup(false));
    }

    public void RespondToSquadInvite(bool didAccept)
    {
        // Ignores clicks before the slide-in completes, and any click after the first response.
        if (!_isActive)
        {
            return;
        }
        
        _isActive = false;
        
        SetButtonsEnabled(false);

        if (didAccept)
        {
            MonoSingleton<GameUIManager>.instance.LoadingScreen.ShowJoiningSquad();
            // With a local player controller present, the handshake must succeed before the accept
            // request is sent. If it fails, the error popup is shown and the client is forcibly
            // disconnected.
            if (PlayerControllerClient.Me != null)
            {
                PlayerControllerClient.Me.OwningProxy.JoinSquadHandshake.Value.StartHandshake().
                    Then(() =>
                    {
                        JoinSquad();
                    }).Catch(
                    (exception) =>
                    {
                        ShowErrorPopup();
                        PlayerControllerClient.Me.ForceClientDisconnect(true);
                    });
            }
            else
            {
                JoinSquad();
            }    
        }
        else
        {
            // Rejecting reuses SquadResponseCallback, so a successful reject also closes the
            // popup.
            MetaServerWrapper.HandleSquadRequest(_playerId, RealtimeSquadDataType.Reject, !StaticConfigurationManager.SharedConfiguration.GameLiftEnabled, SquadResponseCallback);
        }
    }

    private void JoinSquad()
    {
        MetaServerWrapper.HandleSquadRequest(_playerId, RealtimeSquadDataType.Accept,
                    !StaticConfigurationManager.SharedConfiguration.GameLiftEnabled, SquadResponseCallback);
    }

    private void SquadResponseCallback(Response<JoinFriendResponse> response)
    {
        // Either a transport failure or a server-side failure shows the error popup and returns
        // without closing. The buttons stay disabled, and the countdown still closes the popup
        // when it runs out.
        if (!response.IsOk || !response.ResponseData.IsOk)
        {
            ShowErrorPopup();
            return;
        }

        FriendMatchmakeData friendMatchmake = response.ResponseData.Matchmake;
        // Matchmake data, when present, moves this client to the squad's game server; without it,
        // only the popup closes.
        if (friendMatchmake != null)
        {
            WelrenexNetworkManager.ConnectToGameServer(friendMatchmake.ServerUrl, friendMatchmake.Port, friendMatchmake.GameSessionId, friendMatchmake.PlayerSessionId);
        }

        Close();
    }

    private static void ShowErrorPopup()
    {
        BasicTextPopupRequest errorPopupRequest = new BasicTextPopupRequest("Failed to join squad", "Something went wrong joining friend's squad, press OK to return to lobby.", PopupButtonType.Confirm, "FailedJoinSquadInGame");
        // With no close button, the only way out is confirm, which loads the preloader scene.
        errorPopupRequest.HasCloseButton = false;
        errorPopupRequest.ConfirmClickedCallback = (request) =>
        {
            Scenes.LoadScene(Types.CobraSceneType.Preloader);
        };
        PopupManager.ShowPopup(errorPopupRequest);
    }
}
