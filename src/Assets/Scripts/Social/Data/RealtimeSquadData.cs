using Assets.Scripts.Social.Data.Types;
using Beebyte.Obfuscator;

namespace Assets.Scripts.Social.Data
{
    // A squad message from another player: what happened, who it is and how long an invite stays open (seconds).
    [Skip]
    public class RealtimeSquadData
    {
        public RealtimeSquadDataType Reason { get; set; }

        public string Name { get; set; }

        public string PublicId { get; set; }

        public int Timeout { get; set; }
    }
}
