/*
 * Ability sound cues: a one-shot, a loop start, or a loop end.
 */
namespace Assets.Scripts.Types
{
  public enum AbilitySoundType
  {
    OneShot,
    StartLoop,
    EndLoop
  }
}
