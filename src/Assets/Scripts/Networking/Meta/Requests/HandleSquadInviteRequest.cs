using Assets.Scripts.Social.Data.Types;
using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Requests {

    [Skip]
    public class HandleSquadInviteRequest : BaseFriendInteractionRequest {
        public RealtimeSquadDataType Reason;

        /// <summary>
        /// IgnoreGamelift and Version are set only here; both can still be changed later through
        /// their setters.
        /// </summary>
        public HandleSquadInviteRequest(string sessionToken, string publicId, RealtimeSquadDataType reason, bool ignoreGamelift, string version) : base(sessionToken, publicId) {
            Reason = reason;
            IgnoreGamelift = ignoreGamelift;
            Version = version;
        }

        /// <summary>
        /// Boolean that - if true - will create a server even on gamelift project
        /// </summary>
        public bool IgnoreGamelift { get; set; }

        public string Version { get; set; }
    }
}
