/*
 * An internal request, with session token, API key and version, recording for a player id whether
 * the loot goblin was missed.
 */
using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Requests {

    [Skip]
    public class UpdateLootGoblinStateRequest : BaseInternalUserRequest {

        public UpdateLootGoblinStateRequest(string sessionToken, string apiKey, string version) : base(sessionToken, apiKey, version) {}

        public string PlayerId { get; set; }

        public bool IsMiss { get; set; }
    }
}
