/*
 * The server-side login result for a player: ids, name, player data, items, loot goblin state and
 * social info. The constructor stamps the local time, so TimeSinceLogin counts from when this
 * object was built, not from any server-side login time.
 */
using System;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Networking.Meta.Types;
using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Responses {

    [Skip]
    public class InternalLoginResponse : BaseResponse {

        public InternalLoginResponse() {
            LocalTimeOnLogin = DateTime.Now;
        }

        public string PlayerId { get; set; }

        public string PublicId { get; set; }

        public string Name { get; set; }

        public PlayerData PlayerData { get; set; }

        public ArmoryItemData[] Items { get; set; }

        //Loot goblin
        public long TimeSinceLastLG { get; set; }

        public bool IsMissedLG { get; set; }

        public InternalSocialInfo SocialInfo { get; set; }

        public DateTime LocalTimeOnLogin { get; private set; }

        public TimeSpan TimeSinceLogin => DateTime.Now - LocalTimeOnLogin;

        /// <summary>
        /// SocialState falls back to None when SocialInfo is null. FriendId is null whenever that
        /// state is None, which also keeps it from reading a null SocialInfo.
        /// </summary>
        public SocialStateType SocialState => (SocialInfo == null) ? SocialStateType.None : SocialInfo.State;

        public string FriendId => (SocialState == SocialStateType.None) ? null : SocialInfo.FriendId;

    }
}
