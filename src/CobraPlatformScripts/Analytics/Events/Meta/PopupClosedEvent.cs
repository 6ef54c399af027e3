/*
 * Reports a popup closing as "Popup_Close" with the action taken, what triggered the popup and its
 * type, all strings that stay null unless set.
 */
using Assets.Scripts.Analytics.Events.Base;
using Beebyte.Obfuscator;

namespace Assets.Scripts.Analytics.Events.Meta
{
    [Skip]
    public class PopupClosedEvent : CobraAbstractPlayerEvent
    {
        public PopupClosedEvent(string distinctId) : base(distinctId)
        {
        }

        public override string EventName
        {
            get { return "Popup_Close"; }
        }

        public string ActionTaken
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
