using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Social.Data.Types;
using Beebyte.Obfuscator;

namespace Assets.Scripts.Social.Data
{
    // A message the meta server pushes on the player's realtime channel: an error, a squad message
    // (invite, accept, reject, cancel) or the game server a squad was matched to.
    [Skip]
    public class RealtimeMessage
    {
        public RealtimeMessageType Type { get; set; }

        public RealtimeError Error { get; set; }

        public RealtimeSquadData SquadMessage { get; set; }

        public MatchmakeData Matchmake { get; set; }
    }
}
