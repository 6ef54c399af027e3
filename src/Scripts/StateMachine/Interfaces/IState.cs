/*
 * A state that is notified when it is entered and when it is exited.
 */
namespace Assets.Scripts.StateMachine.Interfaces
{
  public interface IState
  {
    void OnEnter();
    void OnExit();
  }
}
