/*
 * The reply to a server start: server parameters, a timestamp and a version string.
 */
using Assets.Scripts.Networking.Meta.Objects;
using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Responses {

    [Skip]
    public class ServerStartedResponse : BaseResponse {
        public ServerParams ServerParams { get; set; }

        public long Timestamp { get; set; }

        public string Version { get; set; }
    }
}
