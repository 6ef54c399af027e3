/*
 * Notification kinds with explicit, spaced values from 0 to 100.
 */
namespace Assets.Scripts.Notifications
{
  public enum NotificationEventType
  {
    FreeChest = 0,
    MonsterChest = 10,
    MutationChest = 20,
    ArmyChest = 30,
    DailyReminder = 100
  }
}
