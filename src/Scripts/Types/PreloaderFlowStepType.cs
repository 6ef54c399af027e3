/*
 * Preloader flow steps from game start to returning to the preloader, numbered 0 to 9 in
 * declaration order.
 */
using Beebyte.Obfuscator;

namespace Assets.Scripts.Types
{
  [Skip]
  public enum PreloaderFlowStepType
  {
    GameStart,
    LoadPreloaderData,
    LoggingIn,
    LogInSuccess,
    LogInFail,
    InitializeTutorial,
    TutorialLoadGameScene,
    LoadingLobbyScene,
    PreloaderDone,
    ReturnedToPreloader
  }
}
