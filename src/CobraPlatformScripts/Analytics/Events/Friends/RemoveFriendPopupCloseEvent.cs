using Assets.Scripts.Analytics.Events.Base;
using Beebyte.Obfuscator;

namespace Analytics.Events.Friends
{
    // The popup asking whether to remove a friend was closed, and whether the friend was removed.
    [Skip]
    public class RemoveFriendPopupCloseEvent : CobraAbstractPlayerEvent
    {
        public RemoveFriendPopupCloseEvent(string distinctId) : base(distinctId)
        {
        }

        public override string EventName
        {
            get { return "Remove_Friend_Popup_Close"; }
        }

        public string RemoteUserID
        {
            get; set;
        }

        public bool Removed
        {
            get; set;
        }
    }
}
