/*
 * The daily chest notification variant whose name "Star chest" appears as given in the title and
 * lower-cased in the text.
 */
using Assets.Scripts.Types;

namespace Assets.Scripts.Notifications.Events
{
    public class MutationChestNotificationEvent : BaseDailyChestBonusNotificationEvent
    {
        public MutationChestNotificationEvent(DailyChestStateType dailyChestState, float chestEarnUnlockIn) : base(dailyChestState, chestEarnUnlockIn)
        {
        }
        
        public override NotificationEventType EventType { get { return NotificationEventType.MutationChest; } }
        protected override string ChestName { get { return "Star chest"; } }
    }
}
