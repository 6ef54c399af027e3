/*
 * Reports a popup opening as "Popup_Open" with the last screen, the trigger and the popup type;
 * PopupClosedEvent records the action taken in place of the last screen.
 */
using Assets.Scripts.Analytics.Events.Base;
using Beebyte.Obfuscator;

namespace Assets.Scripts.Analytics.Events
{
    [Skip]
    public class PopupOpenedEvent : CobraAbstractPlayerEvent
    {
        public PopupOpenedEvent(string distinctId) : base(distinctId)
        {
        }

        public override string EventName
        {
            get { return "Popup_Open"; }
        }

        public string LastScreen
        {
            get; set;
        }

        public string TriggeredBy
        {
            get; set;
        }

        public string PopupType
        {
            get; set;
        }
    }
}
