/*
 * The daily chest notification variant that passes the monster chest name and event type to the
 * shared base logic.
 */
using Assets.Scripts.Types;

namespace Assets.Scripts.Notifications.Events
{
    public class MonsterChestNotificationEvent : BaseDailyChestBonusNotificationEvent
    {
        public MonsterChestNotificationEvent(DailyChestStateType dailyChestState, float chestEarnUnlockIn) : base(dailyChestState, chestEarnUnlockIn)
        {
        }

        public override NotificationEventType EventType { get { return NotificationEventType.MonsterChest; } }
        protected override string ChestName { get { return "Monster chest"; } }
    }
}
