/*
 * A unit's side; None is 2, so a default value reads as Army.
 */
using Beebyte.Obfuscator;

namespace Assets.Scripts.Types
{
  [Skip]
  public enum UnitMetaType
  {
    Army,
    Monster,
    None
  }
}
