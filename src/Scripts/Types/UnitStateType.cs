/*
 * Unit conditions such as airborne, stunned or shielded, numbered 0 to 4.
 */
namespace Assets.Scripts.Types
{
  public enum UnitStateType
  {
    Airborne,
    Stunned,
    Shielded,
    ShieldedBy,
    Buffed
  }
}
