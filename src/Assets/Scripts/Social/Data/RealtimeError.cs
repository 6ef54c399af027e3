using Assets.Scripts.Social.Data.Types;
using Beebyte.Obfuscator;

namespace Assets.Scripts.Social.Data
{
    // Why a squad request failed.
    [Skip]
    public class RealtimeError
    {
        public RealtimeErrorType Reason { get; set; }
    }
}
