/*
 * Kinds of timed stat changes and of movement, rotation and input locks, numbered 0 to 10.
 */
namespace Assets.Scripts.Types
{
  public enum TemporalStatModifierType
  {
    Speed,
    ForwardBoosters,
    Burrow,
    DamageDone,
    DamageReceived,
    HealthRegeneration,
    RotationLock,
    MovementLock,
    AbilityInputLock,
    MovementInputLock,
    Freeze
  }
}
