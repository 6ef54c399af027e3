/*
 * Daily chest states: available, needs more points, or timer refresh.
 */
namespace Assets.Scripts.Types
{
  public enum DailyChestStateType
  {
    Available,
    NeedMorePoints,
    TimerRefresh,
  }
}
