/*
 * Input event kinds: general, non-idle, or bad input, numbered 0 to 2.
 */
namespace Assets.Scripts.Types
{
  public enum InputEventType
  {
    GeneralInputReceived,
    NoneIdleInputReceived,
    BadInputReceived
  }
}
