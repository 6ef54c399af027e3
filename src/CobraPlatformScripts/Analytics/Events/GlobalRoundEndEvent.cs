/*
 * Reports a finished round as "Server_Round_End" on BaseRoundEvent rather than a per-player base:
 * bot and player counts for each side at the end, the round length, how many army players joined,
 * the top three and best monster player ids, the winning team and two capture gate counts.
 */
using Assets.Scripts.Analytics.Events.Base;
using Beebyte.Obfuscator;

namespace Assets.Scripts.Analytics.Events
{
    [Skip]
    public class GlobalRoundEndEvent : BaseRoundEvent
    {
        public GlobalRoundEndEvent(string distinctId) : base(distinctId)
        {
        }

        public override string EventName
        {
            get { return "Server_Round_End"; }
        }

        public int ArmyBotsEndRound
        {
            get; set;
        }

        public int ArmyPlayersEndRound
        {
            get; set;
        }

        public int MonsterBotsEndRound
        {
            get; set;
        }

        public int MonsterPlayersEndRound
        {
            get; set;
        }

        public int RoundDuration
        {
            get; set;
        }

        public int ArmyPlayersJoinedRoundAmount
        {
            get; set;
        }

        /// <summary>
        /// Each place id is a separate string that is null until assigned.
        /// </summary>
        public string FirstPlacePlayerId
        {
            get; set;
        }

        public string SecondPlacePlayerId
        {
            get; set;
        }

        public string ThirdPlacePlayerId
        {
            get; set;
        }

        public string BestMonsterPlayerId
        {
            get; set;
        }

        public string WinningTeam
        {
            get; set;
        }
        
        /// <summary>
        /// The two gate counts are independent ints that default to 0; nothing here checks that the
        /// broken count stays within the total.
        /// </summary>
        public int NumCaptureGate
        {
            get; set;
        }
       
        public int CaptureGateBroken
        {
            get; set;
        }
    }
}
