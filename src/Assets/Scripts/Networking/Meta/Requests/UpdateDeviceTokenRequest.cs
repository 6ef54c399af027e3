/*
 * A session request sending the device token and platform, the same pair LoginRequest carries.
 */
using Assets.Scripts.Networking.Meta.Types;
using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Requests {

    [Skip]
    public class UpdateDeviceTokenRequest : BaseUserRequest {

        public UpdateDeviceTokenRequest(string sessionToken) : base(sessionToken) {}

        public string DeviceToken { get; set; }

        public PlatformType Platform { get; set; }
    }
}
