/*
 * Round flow states; COUNT comes to 7, the number of states before it.
 */
namespace Assets.Scripts.Types
{
  public enum GameStateType
  {
    IdleGameServer,
    RoundInitialization,
    UnitSelection,
    Running,
    RoundOver,
    Intermission,
    RestartRound,
    COUNT
  }
}
