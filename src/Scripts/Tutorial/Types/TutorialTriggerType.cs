/*
 * Signals a tutorial step can raise: advance, fail, or stop.
 */
namespace Assets.Scripts.Tutorial.Types
{

  public enum TutorialTriggerType
  {
    Advance,
    Fail,
    Stop
  }

}
