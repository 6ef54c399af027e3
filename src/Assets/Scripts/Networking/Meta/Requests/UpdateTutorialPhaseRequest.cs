/*
 * A session request reporting tutorial progress along with the game version. Either phase may be
 * left null to send no value for it.
 */
using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Requests {

    [Skip]
    public class UpdateTutorialPhaseRequest : BaseUserRequest {

        public UpdateTutorialPhaseRequest(string sessionToken) : base(sessionToken) {}

        public int? LobbyPhase { get; set; }

        public int? GamePhase { get; set; }

        public int GameVersion { get; set; }
    }
}
