/*
 * Singleton panel that lists friends and pending friend requests fetched from the meta server. It
 * also lets the player share an invite link, start a squad invite, toggle delete mode and log in
 * to Facebook. Show loads the needed scenes additively, then activates the panel and requests the
 * friends list. OnReceivedFriendsList stores the response, updates the empty state and the delete
 * button, and hands a FriendRowListProvider to the scroll list. The stored response is cleared in
 * OnDisable, so each show waits for a fresh reply before raising FriendsPanelShown.
 */
using System;
using Analytics.Events.Objects;
using Assets.Scripts.Facebook;
using Assets.Scripts.Lobby.Popups;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Networking.Meta.Responses;
using Assets.Scripts.Social;
using Assets.Scripts.Utils;
using MideRel.Extensions;
using MideRel.ServerComms.GameServerComms;
using Types;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Social
{
    public class FriendsPanel : MonoSingleton<FriendsPanel>
    {
        [SerializeField] private FriendsDynamicScrollList _friendList;
        [SerializeField] private FriendRowElement _rowPrefab;
        [SerializeField] private Scrollbar _scrollbar;
        [SerializeField] private GameObject _noFriendsText;
        [SerializeField] private GameObject _loadingGameObject;
        [SerializeField] private Button _facebookButton;
        /// <summary>
        /// Active while a Facebook login started from this panel is in progress.
        /// </summary>
        [SerializeField] private GameObject _inputBlocker;

        [Header("Delete")]
        [SerializeField] private Button _deleteFriendsButton;
        [SerializeField] private Sprite _deleteSprite;
        [SerializeField] private Sprite _doneSprite;
        
        // Events

        public static event Action Initialized;
        /// <summary>
        /// Raised with the new state whenever delete mode is set, including the reset in OnDisable.
        /// </summary>
        public event Action<bool> DeleteModeChanged;
        /// <summary>
        /// FriendsPanelShown carries the first response stored after activation, and
        /// FriendsPanelClosed carries the last one, which may be null.
        /// </summary>
        public event Action<GetFriendsDataResponse> FriendsPanelShown;
        public event Action<GetFriendsDataResponse> FriendsPanelClosed;
        public event Action<string> InviteFriendClicked;
        public event Action<string> InviteSquadClicked;

        // Properties
        public bool IsDeleteMode {get; private set;}

        // Consts
        private readonly TriggeredByData _triggeredByData = new TriggeredByData(TriggeredByType.FriendsScreen, null);

        // Private
        private GetFriendsDataResponse _getFriendsDataResponse;
        private FriendRowListProvider _friendRowListProvider;

        // API
        public static void Show()
        {
            // Reaches the singleton instance only after EnsureScenesLoadAdditiveBeforeAction has
            // run its callback.
            SceneUtil.EnsureScenesLoadAdditiveBeforeAction(() =>
            {
                instance.ShowInetrnal();
            }, 10);
        }

        private void ShowInetrnal()
        {
            // The Facebook button appears only when not running on iPhone and not already logged
            // in.
            _facebookButton.gameObject.SetActive(Application.platform != RuntimePlatform.IPhonePlayer && !FacebookWrapper.IsLoggedInToFacebook);
            
            // first we turn on and wait for possible data
            gameObject.SetActive(true);
            // Waits, bounded by 5 seconds, for the reply from the refresh below. Because OnDisable
            // clears the field, a response from an earlier show can't satisfy the wait.
            PromiseUtils.WaitForCondition(() => _getFriendsDataResponse != null, 5f).Done(() =>
            {
                FriendsPanelShown.SafeInvoke(_getFriendsDataResponse);
            });

            // Either way we want to ask for requests on each show
            RefreshFriends();
        }

        public void RefreshFriends()
        {
            // While loading, both the list and the no-friends text are hidden until the reply
            // arrives.
            SetLoading(true);
            MetaServerWrapper.GetFriends(OnReceivedFriendsList);
        }

        private void SetLoading(bool isLoading)
        {
            _loadingGameObject.SetActive(isLoading);
            // Loading ending always shows the no-friends text; OnReceivedFriendsList then sets it
            // from the actual count.
            _noFriendsText.SetActive(!isLoading);
            _friendList.gameObject.SetActive(!isLoading);
        }

        private void OnReceivedFriendsList(Response<GetFriendsDataResponse> response)
        {
            // On failure the list is hidden and the no-friends text stays visible. The stored
            // response stays null, so this reply never satisfies the FriendsPanelShown wait.
            if (!response.IsOk || !response.ResponseData.IsOk)
            {
                Debug.LogError("Failed to receive friends list");
                SetLoading(false);
                _friendList.gameObject.SetActive(false);
                return;
            }

            _getFriendsDataResponse = response.ResponseData;

            SetLoading(false);
            
            FriendRequestData[] friendRequestList = response.ResponseData.FriendRequests;
            ConnectedFriendData[] friendsList = response.ResponseData.Friends;
            
            // Null arrays count as zero, and friends and requests together decide the empty state.
            // For example, 2 friends and 4 requests give 6.
            int friendsListCount = (friendsList?.Length ?? 0) + (friendRequestList?.Length ?? 0);

            // Delete applies to connected friends only, so pending requests alone don't show the
            // button.
            _deleteFriendsButton.gameObject.SetActive(friendsList != null && friendsList.Length > 0);
            _noFriendsText.SetActive(friendsListCount == 0);

            if (friendsListCount > 0)
            {
                // Handle size is 3 divided by the entry count: 6 entries give 0.5, and 3 entries
                // give 1.
                _scrollbar.size = 3f / friendsListCount;
                Bind(friendsList, friendRequestList);
            }
            else
            {
                _friendList.gameObject.SetActive(false);
                _noFriendsText.SetActive(true);
            }
        }

        public void Bind(ConnectedFriendData[] connectedFriendsData, FriendRequestData[] friendRequestsData)
        {
            // Each bind creates a new provider from these arrays and replaces the one the list
            // had.
            _friendRowListProvider = new FriendRowListProvider(_rowPrefab, connectedFriendsData, friendRequestsData);
            _friendList.Setup(_friendRowListProvider);
        }

        public void OnInviteClicked()
        {
            // Sharing needs an invite URL from the login response; without one, nothing is shared
            // and no event is raised.
            if (MetaServerWrapper.LoginResponse == null ||
                MetaServerWrapper.LoginResponse.Social == null ||
                string.IsNullOrEmpty(MetaServerWrapper.LoginResponse.Social.InviteFriendUrl))
            {
                Debug.LogErrorFormat("Attempted to open invite with bad social parameters!");
                return;
            }

            Debug.LogWarning("Need to update text!");
            ShareGameManager.ShareMessage("Title", string.Format("{0}\nBe my friend on {1}!", MetaServerWrapper.LoginResponse.Social.InviteFriendUrl, "Monster Blasters"));
            
            // Listeners receive the same URL that was put in the shared message.
            InviteFriendClicked.SafeInvoke(MetaServerWrapper.LoginResponse.Social.InviteFriendUrl);
        }

        public void OnSquadClicked(string friendId)
        {
            // Only raises the event; sending the squad invite is left to listeners.
            InviteSquadClicked.SafeInvoke(friendId);
        }

        public void OnClickedTrash()
        {
            SetDeleteMode(!IsDeleteMode);
        }

        private void SetDeleteMode(bool isDeleteMode)
        {
            IsDeleteMode = isDeleteMode;

            DeleteModeChanged.SafeInvoke(IsDeleteMode);
            // The trash button shows the done sprite while delete mode is on, and the delete
            // sprite otherwise.
            _deleteFriendsButton.GetComponent<Image>().sprite = !IsDeleteMode ? _deleteSprite : _doneSprite;
        }

        private void OnDisable()
        {
            // Closing always leaves delete mode, so the next show starts with it off.
            SetDeleteMode(false);
            FriendsPanelClosed.SafeInvoke(_getFriendsDataResponse);
            _getFriendsDataResponse = null;
        }

        private void Update()
        {
            // The scrollbar mirrors the list position each frame; it is written here but never
            // read back.
            _scrollbar.value = _friendList.Position01;
        }

        protected override void InternalInit()
        {
            // A static event, so listeners can subscribe before the singleton instance exists.
            Initialized.SafeInvoke();
        }

        private void Start()
        {
            // The panel starts hidden. This deactivation runs OnDisable, which raises
            // FriendsPanelClosed with a null response.
            gameObject.SetActive(false);
        }

        protected override void InternalOnDestroy()
        {
        }

        public void OnClickedFacebookButton()
        {
            if (!FacebookWrapper.IsLoggedInToFacebook)
            {
                // The blocker stays up until the login promise fails or completes, and both
                // handlers remove it.
                _inputBlocker.SetActive(true);
                FacebookWrapper.Login(true, _triggeredByData).
                    Catch((exception) =>
                    {
                        _inputBlocker.SetActive(false);
                    }).
                    Done(() =>
                    {
                        _inputBlocker.SetActive(false);
                    });
            }
        }
    }
}
