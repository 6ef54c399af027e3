using Assets.Scripts.StateMachine.States;
using StateMachine.Base;

namespace Assets.Scripts.UI
{
    // The listening half of AnnouncementsUi: the victory/defeat overlay shows when the round is over on this client
    // and goes away when the next round starts.
    public partial class AnnouncementsUi
    {
        private void RegisterEventListener()
        {
            BaseRoundOverState.RoundOverClient += OnRoundOverClient;
            GameRunningState.RoundStartedClient += Hide;
        }

        private void ClearEventListeners()
        {
            BaseRoundOverState.RoundOverClient -= OnRoundOverClient;
            GameRunningState.RoundStartedClient -= Hide;
        }
    }
}
