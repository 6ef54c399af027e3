/*
 * State machine contract: read the current networked game state, or replace it with another.
 */
using Assets.Scripts.StateMachine.Base;

namespace Assets.Scripts.StateMachine.Interfaces
{
  public interface INetworkedStateMachine
  {
    void SetState(BaseNetworkedGameState gameState);
    BaseNetworkedGameState CurrentGameState { get; }
  }
}
