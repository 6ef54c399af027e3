/*
 * Reports a tutorial phase starting as "Tutorial_Phase_Start" with the phase and its type, the
 * same two strings that TutorialPhaseEndEvent carries.
 */
using Assets.Scripts.Analytics.Events.Base;
using System;
using Beebyte.Obfuscator;

namespace Analytics.Events.Tutorial
{
    [Skip]
    public class TutorialPhaseStartEvent : CobraAbstractPlayerEvent
    {
        public TutorialPhaseStartEvent(string distinctId) : base(distinctId)
        {
        }

        /// <summary>
        /// Both strings stay null unless the caller assigns them.
        /// </summary>
        public string Type
        {
            get; set;
        }

        public string Phase
        {
            get; set;
        }

        public override string EventName
        {
            get { return "Tutorial_Phase_Start"; }
        }
    }
}
