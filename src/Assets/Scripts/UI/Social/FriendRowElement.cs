/*
 * Displays one row of the friends list, either a pending friend request or a connected friend, and
 * sends that row's button actions to the meta server. Bind stores the friend data and picks the
 * layout by runtime type. Connected rows also subscribe to
 * FriendsPanel.instance.DeleteModeChanged, so the layout is redrawn when delete mode flips.
 * Request actions, joining, squad invites and removal each call MetaServerWrapper with a callback
 * that refreshes the panel on success or shows a popup on some failures. Rows are pooled, so
 * ResetObject and OnDestroy remove the event subscription that Bind adds.
 */
using System;
using System.Linq;
using Assets.Scripts.Facebook;
using Assets.Scripts.Lobby.Popups;
using Assets.Scripts.Lobby.Popups.Requests;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Networking.Meta.Responses;
using Assets.Scripts.Networking.Meta.Types;
using Assets.Scripts.UI;
using Assets.Scripts.UI.Lobby;
using Assets.Scripts.UI.Social;
using Assets.Scripts.Utils;
using Assets.Scripts.Utils.ObjectPool;
using MideRel.ServerComms.GameServerComms;
using MideRel.UI.DynamicScrollList;
using UnityEngine;
using UnityEngine.UI;

public class FriendRowElement : PoolableMonoBehaviour<FriendRowElement>, IDynamicListItem
{
    [Header("Shared Elements")]
    [SerializeField]
    private TextAdapter _name;
    [SerializeField]
    private Image _profileImage;
    [SerializeField]
    private GameObject _facebookIcon;
    [SerializeField]
    private Image _background;

    [Header("Connected Friend")]
    [SerializeField]
    private GameObject _rankContainer;
    [SerializeField]
    private Image _arenaImage;
    [SerializeField]
    private TextAdapter _rankText;
    [SerializeField]
    private TextAdapter _playerStatus;
    [SerializeField]
    private GameObject _connectedFriendButtonsContainer;
    [SerializeField]
    private Button _joinGameButton;
    [SerializeField]
    private Button _inviteSquadButton;
    /// <summary>
    /// The code takes the first entry whose MaxArena reaches the friend's arena. With entries in
    /// ascending MaxArena order, each arena therefore maps to the smallest range that covers it.
    /// </summary>
    [SerializeField]
    private FriendArenaImageData[] _arenaImageData;
    [SerializeField]
    private TextAdapter _arenaLevelText;
    [SerializeField]
    private Button _deleteFriendButton;
    [SerializeField]
    private Sprite _defaultProfileSprite;

    [SerializeField, Header("Friend Request")]
    private GameObject _friendRequestContainer;

    /// <summary>
    /// Background tints for each row state: request rows, online and offline connected friends, and
    /// connected friends while the panel is in delete mode.
    /// </summary>
    [Header("Colors")]
    [SerializeField]
    private Color _friendRequestBackground;
    [SerializeField]
    private Color _onlineFriend;
    [SerializeField]
    private Color _offlineFriend;
    [SerializeField]
    private Color _deleteFriend;

    public RectTransform RectTransform { get { return _background.rectTransform; } }

    /// <summary>
    /// Raised with the friend's PublicId when the remove confirmation popup opens; the closed event
    /// also carries whether the player chose Yes.
    /// </summary>
    static public event Action<string> DeleteFriendPopupOpened;
    static public event Action<string, bool> DeleteFriendPopupClosed;

    private BaseFriendData _friendData;
    /// <summary>
    /// Set when a join request is sent and cleared only when the callback reports a failure. On
    /// success it stays set while the client connects to the game server, so further Join clicks on
    /// this row are ignored.
    /// </summary>
    private bool _joinRequestIsPending;

    public void Bind(BaseFriendData friendData)
    {
        // The cast to object forces a plain reference null check, bypassing any overloaded
        // equality operator.
        if (friendData == (object) null)
        {
            Debug.LogError("Attempted to bind null friend!");
            return;
        }

        _friendData = friendData;
        _name.text = friendData.Name;

        bool hasFacebook = (_friendData.Fbid != null);
        if (hasFacebook)
        {
            // The profile sprite is set whenever FacebookWrapper delivers the picture, which can
            // be after Bind has returned.
            FacebookWrapper.GetPicture(_friendData.Fbid).Done(SetProfileImage);
        }
        else
        {
            SetProfileImage(_defaultProfileSprite);
        }

        _facebookIcon.SetActive(hasFacebook);

        ConnectedFriendData connectedfriendData = friendData as ConnectedFriendData;
        if (connectedfriendData != (object) null)
        {
            // Removing first keeps exactly one subscription when a pooled row is bound again.
            // Removing a handler that is not attached does nothing.
            FriendsPanel.instance.DeleteModeChanged -= OnDeleteModeChanged;
            FriendsPanel.instance.DeleteModeChanged += OnDeleteModeChanged;
            ShowConnectedFriend(connectedfriendData);
            return;
        }
        // Request rows do not subscribe to delete mode, so their layout ignores it.
        FriendRequestData friendRequestData = friendData as FriendRequestData;
        if (friendRequestData != (object) null)
        {
            ShowFriendRequest(friendRequestData);
            return;
        }

        // Reached only for BaseFriendData of some other type. The row keeps the name and picture
        // but gets no layout.
        Debug.LogErrorFormat("FriendRowElement: Invalid BaseFriendData received - {0}", friendData);
    }

    private void SetProfileImage(Sprite sprite)
    {
        _profileImage.sprite = sprite;
    }

    /// <summary>
    /// Redraws the whole connected layout from _friendData. The flag argument is not used, because
    /// TrySetDeleteFriendMode reads the mode back from FriendsPanel.
    /// </summary>
    private void OnDeleteModeChanged(bool isDeleteMode)
    {
        ShowConnectedFriend(_friendData as ConnectedFriendData);
    }

    /// <summary>
    /// Shows either the request controls or the connected-friend controls, never both. Later steps
    /// in ShowConnectedFriend may hide parts of them again.
    /// </summary>
    private void SetupView(bool isFriendRequest)
    {
        _rankContainer.SetActive(!isFriendRequest);
        _connectedFriendButtonsContainer.SetActive(!isFriendRequest);
        _playerStatus.gameObject.SetActive(!isFriendRequest);
        _deleteFriendButton.gameObject.SetActive(!isFriendRequest);
        _friendRequestContainer.SetActive(isFriendRequest);
    }

    private void ShowFriendRequest(FriendRequestData friendData)
    {
        SetupView(true);

        // Setup Colors
        _background.color = _friendRequestBackground;
    }

    /// <summary>
    /// Order matters here. SetupView first resets visibility, then delete mode overrides the
    /// buttons and colour, and only when not in delete mode does the friend's status choose them.
    /// </summary>
    private void ShowConnectedFriend(ConnectedFriendData friendData)
    {
        SetupView(false);

        // Setup Arena
        FriendArenaImageData arenaImageData = _arenaImageData.FirstOrDefault(imageData => imageData.MaxArena >= friendData.Arena);
        // Example: with MaxArena values 3, 6 and 9, arena 5 selects the 6 entry, while arena 10
        // finds none and hides the image. The level text is only updated when an entry is found.
        if (arenaImageData == null)
        {
            _arenaImage.gameObject.SetActive(false);
        }
        else
        {
            _arenaImage.gameObject.SetActive(true);
            _arenaImage.sprite = arenaImageData.ArenaSprite;
            _arenaLevelText.text = friendData.Arena.ToString();
        }

        // Trophy and Status
        _rankText.text = _friendData.Rank.ToString("N0");
        // Rank was formatted above with N0, which gives group separators such as 12,345 under an
        // English culture. The hard cast holds because this method is only reached from Bind's
        // connected branch or from the delete-mode handler that branch subscribes.
        ConnectedFriendData connectedFriendData = (ConnectedFriendData) _friendData;
        _playerStatus.text = StringUtil.InsertCharacterBeforeCaps(connectedFriendData.Status.ToString(), " ");

        // In delete mode the row shows only the remove button and the delete colour, so the
        // status-based buttons below are skipped.
        if (TrySetDeleteFriendMode())
        {
            return;
        }

        // Set Default Buttons
        if (connectedFriendData.Status == FriendConnectivityStatusType.Offline)
        {
            // Offline friends get no join or invite buttons.
            _connectedFriendButtonsContainer.SetActive(false);
            _background.color = _offlineFriend;
            return;
        }

        // Setup Colors
        _background.color = _onlineFriend;

        // Setup Squad and Join game buttons
        _inviteSquadButton.interactable = connectedFriendData.Status != FriendConnectivityStatusType.InSquad;
        // Invite is disabled for friends already in a squad, and Join is disabled for friends
        // whose status is plain Online.
        _joinGameButton.interactable = connectedFriendData.Status != FriendConnectivityStatusType.Online;
    }

    private bool TrySetDeleteFriendMode()
    {
        // Without a panel instance the row is drawn as not in delete mode.
        if (!FriendsPanel.instance)
        {
            return false;
        }
        if (FriendsPanel.instance.IsDeleteMode)
        {
            _background.color = _deleteFriend;
            _connectedFriendButtonsContainer.SetActive(false);
            _deleteFriendButton.gameObject.SetActive(true);
            return true;
        }
        _deleteFriendButton.gameObject.SetActive(false);
        return false;
    }

    public void AcceptFriendRequest()
    {
        RespondToFriendRequest(FriendRequestActionType.Accept);
    }

    /// <summary>
    /// Accept, Ignore and Block all go through the same server call and share
    /// RespondToFriendRequestCallback.
    /// </summary>
    private void RespondToFriendRequest(FriendRequestActionType response)
    {
        MetaServerWrapper.RespondToFriendRequest(_friendData, response, RespondToFriendRequestCallback);
    }

    public void RejectFriendRequest()
    {
        RespondToFriendRequest(FriendRequestActionType.Ignore);
    }

    public void BlockFriendRequest()
    {
        RespondToFriendRequest(FriendRequestActionType.Block);
    }

    private void RespondToFriendRequestCallback(Response<RespondFriendRequestResponse> response)
    {
        // Both the transport response and the server's own result must be OK. Otherwise nothing
        // changes and no message is shown.
        if (!response.IsOk || !response.ResponseData.IsOk)
        {
            return;
        }
        FriendsPanel.instance.RefreshFriends();
    }

    public void JoinGame()
    {
        // Ignores repeated clicks while a join request is in flight.
        if (_joinRequestIsPending)
        {
            return;
        }

        _joinRequestIsPending = true;
        MetaServerWrapper.JoinFriendSession(_friendData, JoinGameCallback);
    }

    private void JoinGameCallback(Response<JoinFriendResponse> response)
    {
        // On success the flag stays set, and the client connects using the server URL, port and
        // session ids returned by the server.
        if (response.IsOk && response.ResponseData.IsOk && response.ResponseData.Matchmake != null)
        {
            FriendMatchmakeData matchmakeData = response.ResponseData.Matchmake;
            WelrenexNetworkManager.ConnectToGameServer(matchmakeData.ServerUrl, matchmakeData.Port,
                matchmakeData.GameSessionId, matchmakeData.PlayerSessionId);

            return;
        }

        // Each failure path below clears the flag so the player can try again.
        _joinRequestIsPending = false;

        // A transport-level failure gets the generic message without the StatusCode being checked.
        if (response.ServerResponse.ResponseStatus != ResponseStatusType.Ok)
        {
            PopupManager.ShowPopup(new BasicTextPopupRequest("Failed to join friend",
                "Something went wrong, please try again later", PopupButtonType.Confirm, "JoinFriendFailed"));
            return;
        }

        // A friend in the lobby has no game to join, so the player is offered a squad invite
        // instead and the friend list is refreshed.
        if (response.ResponseData.StatusCode == StatusCodeType.FriendInLobby)
        {
            BasicTextPopupRequest request = new BasicTextPopupRequest("Invite to squad?",
                $"{_friendData.Name} isn't playing right now.\nWould you like to invite him to play in a squad?",
                PopupButtonType.YesNo, "JoinFriendInLobby")
            {
                YesNoClickedCallback = (basePopupRequest, didClickYes) => { if (didClickYes) InviteToSquad(_friendData); }
            };
            PopupManager.ShowPopup(request);
            FriendsPanel.instance.RefreshFriends();
            return;
        }

        string popupMessage;
        // Only the offline case also refreshes the list; the other codes just pick the popup text.
        switch (response.ResponseData.StatusCode)
        {
            case StatusCodeType.FriendIsOffline:
                popupMessage = $"{_friendData.Name} has just left the game and is now offline";
                FriendsPanel.instance.RefreshFriends();
                break;
            case StatusCodeType.GameSessionFull:
                popupMessage = "Game is full";
                break;
            case StatusCodeType.FriendGameVersionOld:
                popupMessage = "Your friend is playing an older version of the game.";
                break;
            case StatusCodeType.SelfGameVersionOld:
                popupMessage = "Your friend is playing an newer version of the game.";
                break;
            default:
                popupMessage = "Something went wrong, please try again later";
                break;
        }

        BasicTextPopupRequest popupRequest = new BasicTextPopupRequest("Failed to join friend",
            popupMessage, PopupButtonType.Confirm, "JoinFriendFailed");
        PopupManager.ShowPopup(popupRequest);
    }

    public void SendSquadInvite()
    {
        InviteToSquad(_friendData);
    }

    private void InviteToSquad(BaseFriendData baseFriendData)
    {
        // The panel is told about the click before the invite request is sent, whatever the result
        // turns out to be.
        FriendsPanel.instance.OnSquadClicked(baseFriendData.PublicId);
        MetaServerWrapper.InviteFriendToSquad(baseFriendData, InviteFriendToSquadCallback);
    }

    /// <summary>
    /// Shows a Yes/No confirmation; the friend is only removed in the callback after Yes.
    /// </summary>
    public void OnClickRemove()
    {
        BasicTextPopupRequest request = new BasicTextPopupRequest("Remove friend",
            $"Are you sure you want to remove {_friendData.Name}?",
            PopupButtonType.YesNo, "RemoveFriend") {YesNoClickedCallback = DeleteFriendYesNoClickedCallback};
        PopupManager.ShowPopup(request);
        DeleteFriendPopupOpened.SafeInvoke(_friendData.PublicId);
    }

    private void DeleteFriendYesNoClickedCallback(BasePopupRequest basePopupRequest, bool shouldDelete)
    {
        // The closed event fires for both answers, before any server request is made.
        DeleteFriendPopupClosed.SafeInvoke(_friendData.PublicId, shouldDelete);
        if (shouldDelete)
        {
            // Removal is sent as a Block action on the friend-request endpoint.
            // DeleteFriendCallback then refreshes the list on success.
            MetaServerWrapper.RespondToFriendRequest(_friendData, FriendRequestActionType.Block,
                DeleteFriendCallback);
        }
    }

    private void DeleteFriendCallback(Response<RespondFriendRequestResponse> response)
    {
        if (!response.IsOk || !response.ResponseData.IsOk)
        {
            return;
        }
        FriendsPanel.instance.RefreshFriends();
    }

    private void InviteFriendToSquadCallback(Response<InviteFriendToSquadResponse> response)
    {
        if (!response.IsOk || !response.ResponseData.IsOk)
        {
            // A transport failure ends silently; only failures reported by the server show a
            // popup.
            if (response.ServerResponse.ResponseStatus != ResponseStatusType.Ok)
            {
                return;
            }

            string inviteErrorMessage;
            switch (response.ResponseData.StatusCode)
            {
                case StatusCodeType.FriendGameVersionOld:
                    inviteErrorMessage = _friendData.Name + " is playing an older version of the game.";
                    break;
                case StatusCodeType.SelfGameVersionOld:
                    inviteErrorMessage = _friendData.Name + " is playing an newer version of the game.";
                    break;
                case StatusCodeType.FriendIsOffline:
                    inviteErrorMessage = _friendData.Name + " went offline.";
                    break;
                case StatusCodeType.FriendInSquad:
                    inviteErrorMessage = _friendData.Name + " is already in a squad.";
                    break;
                case StatusCodeType.GeneralError:
                    inviteErrorMessage = "Sorry, something went wrong..";
                    break;
                default:
                    // Any status code not listed throws ArgumentOutOfRangeException, so no popup
                    // or refresh happens for it.
                    throw new ArgumentOutOfRangeException();
            }

            BasicTextPopupRequest popupRequest = new BasicTextPopupRequest(
                "Failed to invite " + _friendData.Name,
                inviteErrorMessage, PopupButtonType.Confirm, "FailedToInviteToSquad");
            PopupManager.ShowPopup(popupRequest);
            FriendsPanel.instance.RefreshFriends();
            return;
        }

        // On success the panel is hidden, and the waiting screen is shown for this friend with the
        // timeout from the response.
        FriendsPanel.instance.gameObject.SetActive(false);
        WaitingCanvas.ShowWaitingForSquadInvite(_friendData.PublicId, response.ResponseData.Timeout);
    }

    public void OnListItemClick()
    {

    }

    protected override void ResetObject()
    {
        // Unsubscribes and clears the friend, so a recycled row no longer redraws on delete-mode
        // changes before its next Bind.
        FriendsPanel.instance.DeleteModeChanged -= OnDeleteModeChanged;
        _friendData = null;
        gameObject.SetActive(false);
    }

    private void OnDestroy()
    {
        // Unity's null check covers a panel that is missing or already destroyed.
        if (FriendsPanel.instance != null)
        {
            FriendsPanel.instance.DeleteModeChanged -= OnDeleteModeChanged;
        }
    }
}
