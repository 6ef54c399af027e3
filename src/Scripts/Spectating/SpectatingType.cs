/*
 * What a spectator follows: a monster, the army, or either side's target.
 */
using Beebyte.Obfuscator;

namespace Assets.Scripts.Spectating
{
  [NoNeedToSkip]
  public enum SpectatingType
  {
    Monster,
    Army,
    MonsterTarget,
    ArmyTarget,
  }
}
