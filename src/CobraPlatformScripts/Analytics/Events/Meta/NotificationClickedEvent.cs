/*
 * Reports a clicked notification as "Notification_Click", carrying only the notification's integer
 * id, which reads 0 if the caller never sets it.
 */
using Assets.Scripts.Analytics.Events.Base;
using Beebyte.Obfuscator;

namespace Assets.Scripts.Analytics.Events.Meta
{
    public class NotificationClickedEvent : CobraAbstractPlayerEvent
    {
        public NotificationClickedEvent(string distinctId) : base(distinctId)
        {
        }
        
        public int NotificationId { get; set; }
        
        public override string EventName
        {
            get { return "Notification_Click"; }
        }
    }
}
