/*
 * Schedules one notification for each free chest slot still empty, up to two slots, spaced four
 * hours apart.
 */
using System.Collections.Generic;

namespace Assets.Scripts.Notifications.Events
{
    public class FreeChestNotificationEvent : BaseNotificationEvent
    {
        private readonly int _currentFreeChests;
        private readonly float _nextFreeChestIn;

        public FreeChestNotificationEvent(int currentFreeChests, float nextFreeChestIn)
        {
            _currentFreeChests = currentFreeChests;
            _nextFreeChestIn = nextFreeChestIn;
        }

        public override NotificationEventType EventType { get { return NotificationEventType.FreeChest; } }

        public override List<NotificationData> Resolve()
        {
            var result = new List<NotificationData>();

            if (_nextFreeChestIn > 0)
            {
                var chestCount = 0;
                var time = CreationTime.AddSeconds(_nextFreeChestIn);

                // For example, with currentFreeChests 0 and nextFreeChestIn 60, there are two
                // notifications, at +60 s with number 2 and at +60 s +4 h with number 3. A value
                // of 1 gives one, and 2 or more gives none.
                for (var index = _currentFreeChests; index < 2; index++)
                {
                    var text = NotificationManager.GetNotificationText(NotificationManager.NotificationTextKey.FreeChestReady);
                    result.Add(new NotificationData(time, text.Title, text.Text, EventType, 2 + chestCount));
                    time = time.AddHours(4);
                    chestCount++;
                }
            }

            return result;
        }
    }
}
