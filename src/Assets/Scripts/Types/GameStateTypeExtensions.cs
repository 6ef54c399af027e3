using Assets.Scripts.Types;

namespace Assets.Scripts.StateMachine
{
    // Questions about the round's state (CobraStateMachine.GameState), in the state machine's namespace that all
    // the callers import.
    public static class GameStateTypeExtensions
    {
        public static bool IsRunningState(this GameStateType gameState)
        {
            return gameState == GameStateType.Running;
        }

        // Players pick units while the round's unit selection runs and, to respawn, while the round runs.
        public static bool IsCanSelectUnitState(this GameStateType gameState)
        {
            return gameState == GameStateType.UnitSelection || gameState == GameStateType.Running;
        }
    }
}
