/*
 * Base for every notification event. The creation time is captured at construction, and Resolve
 * later turns the event into notification data.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;

namespace Assets.Scripts.Notifications.Events
{
    public abstract class BaseNotificationEvent
    {
        /// <summary>
        /// A five-minute delay used by the army chest reminder.
        /// </summary>
        protected static readonly TimeSpan ForgotToOpenChestRemainderDelay = new TimeSpan(0, 5, 0);
        protected static readonly TimeSpan UnearnedChestRemainderDelay = new TimeSpan(1, 0, 0);

        public abstract NotificationEventType EventType { get; }

        protected BaseNotificationEvent()
        {
            // The local clock is read once here, so later time offsets are relative to when the
            // event was built.
            CreationTime = DateTime.Now;
        }

        protected DateTime CreationTime { get; private set; }
        public abstract List<NotificationData> Resolve();
    }
}
