/*
 * Turns the army chest state captured at construction into at most one local notification. If a
 * chest is unlocking, the notification fires when it finishes; if none is unlocking but locked
 * chests remain, a reminder fires five minutes later.
 */
using System.Collections.Generic;
using Assets.Scripts.Networking.Meta.Types;

namespace Assets.Scripts.Notifications.Events
{
    public class ArmyChestNotificationEvent : BaseNotificationEvent
    {
        private readonly ChestType _chestTypeBeingUnlocked;
        private readonly float _chestUnlockedIn;
        private readonly int _totalLockedChests;
        private readonly int _totalUnlockedChests;

        public ArmyChestNotificationEvent(ChestType chestTypeBeingUnlocked, float chestUnlockedIn, int totalLockedChests, int totalUnlockedChests)
        {
            _chestTypeBeingUnlocked = chestTypeBeingUnlocked;
            _chestUnlockedIn = chestUnlockedIn;
            _totalLockedChests = totalLockedChests;
            _totalUnlockedChests = totalUnlockedChests;
        }

        public override NotificationEventType EventType { get { return NotificationEventType.ArmyChest; } }

        public override List<NotificationData> Resolve()
        {
            var result = new List<NotificationData>();

            // For example, with chest type Gold and 3600 seconds left, the notification fires one
            // hour after this event was created, and both title and text are formatted with the
            // chest type.
            if (_chestTypeBeingUnlocked != ChestType.None && _chestUnlockedIn > 0)
            {
                var text = NotificationManager.GetNotificationText(NotificationManager.NotificationTextKey.ArmyChestReady);
                result.Add(new NotificationData(CreationTime.AddSeconds(_chestUnlockedIn),
                    string.Format(text.Title, _chestTypeBeingUnlocked),
                    string.Format(text.Text, _chestTypeBeingUnlocked), EventType, 2));
            }
            else if (_chestTypeBeingUnlocked == ChestType.None && _totalLockedChests > 0)
            {
                var text = NotificationManager.GetNotificationText(NotificationManager.NotificationTextKey.ArmyChestUnlock);
                result.Add(new NotificationData(ForgotToOpenChestRemainderDelay, text.Title, text.Text, EventType, 2));
            }

            return result;
        }
    }
}
