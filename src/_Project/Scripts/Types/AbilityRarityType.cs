/*
 * Ability rarities by declaration order: Legendary is 2 and Epic is 3.
 */
using Beebyte.Obfuscator;

namespace Assets.Scripts.Types
{
  [Skip]
  public enum AbilityRarityType
  {
    Common,
    Rare,
    Legendary,
    Epic,
  }
}
