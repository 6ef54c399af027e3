using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Requests {

    [Skip]
    public class JoinFriendRequest : BaseFriendInteractionRequest {

        public JoinFriendRequest(string sessionToken, string publicId, bool ignoreGamelift, string version) : base(sessionToken, publicId) {
            IgnoreGamelift = ignoreGamelift;
            Version = version;
        }

        /// <summary>
        /// Boolean that - if true - will create a server even on gamelift project
        /// </summary>
        public bool IgnoreGamelift { get; set; }

        /// <summary>
        /// Version is publicly settable here, unlike the read-only Version on internal requests.
        /// </summary>
        public string Version { get; set; }
    }
}
