/*
 * A session request whose only payload is the QuestId of the quest being acted on.
 */
using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Requests {

    [Skip]
    public class QuestRelatedRequest : BaseUserRequest {

        public QuestRelatedRequest(string sessionToken) : base(sessionToken) {}

        public string QuestId { get; set; }
    }
}
