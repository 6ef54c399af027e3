using Assets.Scripts.Analytics.Events.Base;
using Beebyte.Obfuscator;

namespace Analytics.Events.Friends
{
    // The popup asking whether to remove a friend was opened.
    [Skip]
    public class RemoveFriendPopupOpenEvent : CobraAbstractPlayerEvent
    {
        public RemoveFriendPopupOpenEvent(string distinctId) : base(distinctId)
        {
        }

        public override string EventName
        {
            get { return "Remove_Friend_Popup_Open"; }
        }

        public string RemoteUserID
        {
            get; set;
        }
    }
}
