/*
 * Schedules four "come back" reminders at 1, 2, 3 and 7 days. The manager registers it at startup,
 * so it is resolved again on every pause.
 */
using System;
using System.Collections.Generic;

namespace Assets.Scripts.Notifications.Events
{
    public class DailyReminderNotificationEvent : BaseNotificationEvent
    {
        public DailyReminderNotificationEvent()
        {
        }

        public override NotificationEventType EventType { get { return NotificationEventType.DailyReminder; } }

        /// <summary>
        /// The TimeSpan constructor adds each delay to the clock when Resolve runs, so the
        /// reminders restart from the latest pause. Numbers 1 to 4 keep their scheduled ids apart.
        /// </summary>
        public override List<NotificationData> Resolve()
        {
            var result = new List<NotificationData>();
            var text = NotificationManager.GetNotificationText(NotificationManager.NotificationTextKey.Return1);
            result.Add(new NotificationData(TimeSpan.FromDays(1), text.Title, text.Text, EventType, 1));
            text = NotificationManager.GetNotificationText(NotificationManager.NotificationTextKey.Return2);
            result.Add(new NotificationData(TimeSpan.FromDays(2), text.Title, text.Text, EventType, 2));
            text = NotificationManager.GetNotificationText(NotificationManager.NotificationTextKey.Return3);
            result.Add(new NotificationData(TimeSpan.FromDays(3), text.Title, text.Text, EventType, 3));
            text = NotificationManager.GetNotificationText(NotificationManager.NotificationTextKey.Return4);
            result.Add(new NotificationData(TimeSpan.FromDays(7), text.Title, text.Text, EventType, 4));

            return result;
        }
    }
}
