/*
 * Ability slots; Invalid is 0, so a default value is Invalid.
 */
using Beebyte.Obfuscator;

namespace Assets.Scripts.Types
{
  [Skip]
  public enum AbilitySlotType
  {
    Invalid,
    Main,
    Secondary,
    Ultimate
  }
}
