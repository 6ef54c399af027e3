/*
 * Summarizes a play session as "Session_End": lobby entries, rounds and wins, coins and gems
 * earned against spent, chests held by kind, chest unlocks by source and pending requests. Every
 * counter is a plain int with no checks, so negative or stale values pass through as set, and any
 * counter left unassigned reads 0.
 */
using Assets.Scripts.Analytics.Events.Base;
using Beebyte.Obfuscator;

namespace Assets.Scripts.Analytics.Events
{
    [Skip]
    public class EndSessionEvent : CobraAbstractPlayerEvent
    {
        public EndSessionEvent(string distinctId) : base(distinctId)
        {
        }

        public override string EventName
        {
            get { return "Session_End"; }
        }

        public int EnterLobbyCount
        {
            get; set;
        }

        public int TotalRoundsInSession
        {
            get; set;
        }

        public int TotalWinsInSession
        {
            get; set;
        }

        /// <summary>
        /// Earned and used totals are kept apart, so a net change is their difference: 120 coins
        /// earned and 45 used give a net gain of 75.
        /// </summary>
        public int TotalCoinsEarned
        {
            get; set;
        }

        public int CoinsUsedInSession
        {
            get; set;
        }

        public int TotalGemsEarned
        {
            get; set;
        }

        public int GemsUsedInSession
        {
            get; set;
        }

        /// <summary>
        /// These eight available-chest counters have the same names as those on StartSessionEvent,
        /// so holdings at the start and end of a session can be compared field by field.
        /// </summary>
        public int AvailableFreeChests
        {
            get; set;
        }

        public int AvailableMonsterChests
        {
            get; set;
        }

        public int AvailableStarChests
        {
            get; set;
        }

        public int AvailableCommonChests
        {
            get; set;
        }

        public int AvailableLimitedChests
        {
            get; set;
        }

        public int AvailableRareChests
        {
            get; set;
        }

        public int AvailableUniqueChests
        {
            get; set;
        }

        public int AvailableExtraordinaryChests
        {
            get; set;
        }

        /// <summary>
        /// The three unlock counters are independent of the available-chest counters; nothing here
        /// keeps them consistent.
        /// </summary>
        public int ChestFreeUnlock
        {
            get; set;
        }

        public int ChestMonsterUnlock
        {
            get; set;
        }

        public int ChestCrownUnlock
        {
            get; set;
        }

        public int PendingRequests
        {
            get; set;
        }
    }
}
