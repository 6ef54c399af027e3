/*
 * Captures the player's situation at session start as "Session_Start": chest holdings by kind,
 * time zone, connection, operating system, device, language, name and id, a social link flag,
 * friend and request counts, and experiment assignment. The chest counters have the same names as
 * those on EndSessionEvent, so the two can be compared across one session. Every value is filled
 * in by the caller, so unset strings are null and unset counts are 0.
 */
using Assets.Scripts.Analytics.Events.Base;
using System;
using Beebyte.Obfuscator;

namespace Assets.Scripts.Analytics.Events
{
    [Skip]
    public class StartSessionEvent : CobraAbstractPlayerEvent
    {
        public StartSessionEvent(string distinctId) : base(distinctId)
        {
        }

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

        public string TimeZone
        {
            get; set;
        }

        public string ConnectionType
        {
            get; set;
        }

        public string OperatingSystem
        {
            get; set;
        }

        public string Device
        {
            get; set;
        }

        public string SystemLanguage
        {
            get; set;
        }

        public string PlayerName
        {
            get; set;
        }

        public bool ConnectedToFacebook
        {
            get; set;
        }

        /// <summary>
        /// This is a separate property from the distinct id passed to the base constructor, and
        /// nothing here ties the two together.
        /// </summary>
        public string PlayerID
        {
            get; set;
        }

        public int OnlineFriends
        {
            get; set;
        }

        public int PendingRequests
        {
            get; set;
        }

        /// <summary>
        /// The experiment and variation ids are independent strings; nothing here checks that a
        /// variation belongs to the experiment.
        /// </summary>
        public string ExperimentId
        {
            get; set;
        }

        public string ExperimentVariationId
        {
            get; set;
        }



        public override string EventName
        {
            get { return "Session_Start"; }
        }
    }
}
