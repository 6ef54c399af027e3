using Analytics.Events.Base;
using Beebyte.Obfuscator;

namespace Assets.Scripts.Analytics.Events.Base
{
    // An event about a player in a session: the session, the player's progress and balances, and the client's build.
    [Skip]
    public abstract class CobraAbstractPlayerEvent : CobraAbstractEvent
    {
        protected CobraAbstractPlayerEvent(string distinctId) : base(distinctId)
        {
        }

        public string SessionID
        {
            get; set;
        }

        public int SessionDuration
        {
            get; set;
        }

        public int PlayerRank
        {
            get; set;
        }

        public int CurrentArena
        {
            get; set;
        }

        public int CoinsBalance
        {
            get; set;
        }

        public int GemsBalance
        {
            get; set;
        }

        public string ApplicationPlatform
        {
            get; set;
        }

        public string Version
        {
            get; set;
        }

        public string UDID
        {
            get; set;
        }
    }
}
