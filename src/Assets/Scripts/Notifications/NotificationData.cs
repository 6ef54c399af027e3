/*
 * Holds one scheduled notification: its trigger time, texts, event type and a number that the
 * manager adds to the type to form the id.
 */
using System;
using Assets.Scripts.Notifications.Events;

namespace Assets.Scripts.Notifications
{
    public class NotificationData
    {
        public NotificationData(DateTime triggerWhen, string title, string text, NotificationEventType eventType, int number)
        {
            TriggerWhen = triggerWhen;
            Title = title;
            Text = text;
            EventType = eventType;
            Number = number;
        }

        /// <summary>
        /// A relative delay is added to the current clock at construction, not at scheduling time.
        /// </summary>
        public NotificationData(TimeSpan triggerWhen, string title, string text, NotificationEventType eventType, int number)
        {
            TriggerWhen = DateTime.Now.Add(triggerWhen);
            Title = title;
            Text = text;
            EventType = eventType;
            Number = number;
        }

        public int Number { get; private set; }
        public DateTime TriggerWhen { get; private set; }
        public string Title { get; private set; }
        public string Text { get; private set; }
        public NotificationEventType EventType { get; private set; }
        /// <summary>
        /// The image URL is set after construction, and the manager forwards it only on Android.
        /// </summary>
        public string ImageUrl { get; set; }

        /// <summary>
        /// Only the text is extended. The title, trigger time and id of this instance are kept, so
        /// the merged notification appears once, at this instance's time.
        /// </summary>
        public void MergeNotifications(NotificationData notificationData)
        {
            Text += "\n" + notificationData.Text;
        }
    }
}
