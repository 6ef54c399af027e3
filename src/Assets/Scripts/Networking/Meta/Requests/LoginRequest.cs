/*
 * The client login payload, sent without a session token: external ids, a device token, game and
 * SDK versions, language, platform, timezone, operating system and a new-session flag.
 */
using System.Collections.Generic;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Networking.Meta.Types;
using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Requests {

    [Skip]
    public class LoginRequest {
        public List<ExternalId> ExternalIds;

        public string DeviceToken;

        public int GameVersion;

        public string Language;

        public PlatformType Platform;

        public int Timezone;

        public bool IsNewSession;

        public string SDKVersion;

        public string OperatingSystem;

        public string IDFA;
    }
}
