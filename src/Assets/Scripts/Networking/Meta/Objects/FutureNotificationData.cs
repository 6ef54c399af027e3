using System;
using Assets.Scripts.Notifications;
using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Objects {

    // A local notification the meta server asks the client to schedule.
    [Skip]
    public class FutureNotificationData {

        // Seconds from now until the notification is shown.
        public int SecondsFromNow { get; set; }

        public string Title { get; set; }

        public string Text { get; set; }

        public NotificationEventType EventType { get; set; }

        public int Number { get; set; }

        public NotificationData AsNotificationData() {
            return new NotificationData(TimeSpan.FromSeconds(SecondsFromNow), Title, Text, EventType, Number);
        }
    }
}
