/*
 * Reports one tutorial step as "Tutorial_Step" with its phase, its step name and a result flag.
 */
using Assets.Scripts.Analytics.Events.Base;
using Beebyte.Obfuscator;

namespace Analytics.Events.Tutorial
{
    [Skip]
    public class TutorialStepEvent : CobraAbstractPlayerEvent
    {
        public TutorialStepEvent(string distinctId) : base(distinctId)
        {
        }

        public override string EventName
        {
            get { return "Tutorial_Step"; }
        }

        public string Phase
        {
            get; set;
        }

        public string Step
        {
            get; set;
        }

        /// <summary>
        /// Defaults to false, so a step whose result is never set reads as false.
        /// </summary>
        public bool Result
        {
            get; set;
        }
    }
}
