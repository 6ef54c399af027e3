/*
 * Tracks, on clients, whether another player's unit is a session friend of the local player. Once
 * that is known, it refreshes the unit's health bar, affiliation colors and world UI binding. If
 * the first lookup finds nothing, it listens to the friends manager's change event and queries
 * again on each event until a status appears, then unsubscribes. OnNetworkDestroy also
 * unsubscribes, in case no status ever arrived.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.Types;
using UnityEngine.Networking;

namespace Assets.Scripts.Units.Controllers
{
    public class UnitSocialController : BaseUnitController
    {
        public InSessionFriendType? FriendStatusToLocalPlayer { get; private set; }

        public override void OnNetworkDestroy()
        {
            base.OnNetworkDestroy();
            if (SessionFriendsManager.Instance)
            {
                SessionFriendsManager.Instance.FriendStatusChangedClient -= OnFriendStatusChangedClient;
            }
        }

        protected override void OnStartClientWithLocalPlayerControllerAssigned()
        {
            // The local player's own unit has no friend relation to itself, so it never
            // subscribes.
            if (Owner.IsMine)
                return;

            //Get initial friend status (e.g. on join room)
            UpdateFriendStatusToLocalPlayer();

            if (FriendStatusToLocalPlayer == null)
                SessionFriendsManager.Instance.FriendStatusChangedClient += OnFriendStatusChangedClient;
        }

        private void UpdateFriendStatusToLocalPlayer()
        {
            // The lookup uses the owner's game server id; null means no friend relation is known
            // yet, and none of the UI is refreshed.
            FriendStatusToLocalPlayer = SessionFriendsManager.Instance.GetFriendStatusByGameServerId(Owner.GameServerId);

            if (FriendStatusToLocalPlayer == null)
                return;

            Owner.UiController.SetHealthBar();
            Owner.SetupUnitAffiliation();

            WorldUIController worldUIController = GetComponent<WorldUIController>();
            if (worldUIController != null)
            {
                worldUIController.BindToFriend(Owner, FriendStatusToLocalPlayer.Value);
            }
        }

        private void OnFriendStatusChangedClient(string friendName, InSessionFriendType friendType, InSessionFriendStatusType status)
        {
            // The event arguments are ignored and the status is read again for this unit's owner,
            // so events about other players just repeat the check and the handler stays
            // subscribed.
            UpdateFriendStatusToLocalPlayer();

            if (FriendStatusToLocalPlayer != null)
                SessionFriendsManager.Instance.FriendStatusChangedClient -= OnFriendStatusChangedClient;
        }

        private void UNetVersion()
        {
        }

        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            bool result = default(bool);
            bool flag = base.OnSerialize(writer, forceAll);
            return result || flag;
        }

        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            base.OnDeserialize(reader, initialState);
        }
    }
}
