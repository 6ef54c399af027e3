/*
 * Tutorial phase identifiers, numbered 0 to 3 in declaration order.
 */
namespace Assets.Scripts.Tutorial.Types
{

  public enum TutorialPhaseType
  {
    GamePhaseIntroduceAbilitiesAndKillMonster,
    LobbyPhaseUnlockChest,
    LobbyPhaseOpenChest,
    LobbyPhaseUpgradeAbility,
  }

}
