/*
 * Lobby tutorial phases 0 to 3, then a waiting value at 998 and Completed at 999.
 */
using Beebyte.Obfuscator;

namespace Assets.Scripts.Tutorial.Types
{
  [Skip]
  public enum LobbyTutorialPhase
  {
    New,
    UnlockTutorialChest,
    UpgradeAbility,
    UnlockMonsterChest,

    WaitingForGamePhaseCompletion = 998,

    Completed = 999,
  }
}
