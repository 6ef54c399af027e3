/*
 * In-game tutorial phases run 0 to 4, and Completed is fixed at 999.
 */
using Beebyte.Obfuscator;

namespace Assets.Scripts.Tutorial.Types
{
  [Skip]
  public enum GameTutorialPhase
  {
    New,
    PlaySoldier,
    PlayHelicopter,
    DefendCity,
    PlayMonster,
    Completed = 999,
  }
}
