/*
 * Shows a game-starting banner with a countdown. Through the state machine subscription, added in
 * InternalInit and removed in InternalOnDestroy, the container is shown in every state except
 * Running and hidden on Running. ShowGameStarting shows it with the unit type in capitals and
 * counts down from the message's time, hiding the container when the countdown ends.
 */
using Assets.Scripts.Messages;
using Assets.Scripts.StateMachine;
using Assets.Scripts.Types;
using Assets.Scripts.UI;
using UnityEngine;
using UnityEngine.UI;

public class StartingGameUIController : MonoSingleton<StartingGameUIController>
{
    [SerializeField]
    private GameObject _gameStartingContainer;

    [SerializeField]
    private TimerText _gameStartingTimer;

    [SerializeField]
    private Text _gameStartingText;

    protected override void InternalInit()
    {
        CobraStateMachine.GameStateChanged += GameFlowManagerOnGameStateChanged;
    }

    protected override void InternalOnDestroy()
    {
        CobraStateMachine.GameStateChanged -= GameFlowManagerOnGameStateChanged;
    }

    private void GameFlowManagerOnGameStateChanged(GameStateType gameStateType)
    {
        _gameStartingContainer.SetActive(gameStateType != GameStateType.Running);
    }

    public void ShowGameStarting(GameStartingMessage message)
    {
        _gameStartingContainer.SetActive(true);
        
        _gameStartingText.text = string.Format("STARTING GAME AS {0} IN:", message.UnitType.ToString().ToUpper());
        
        _gameStartingTimer.StartCountdown(message.Time, () =>
        {
            _gameStartingContainer.SetActive(false);
        }, true, 0.2f, 0.8f);
    }
}
