/*
 * Shows the round's remaining time as mm:ss and hands over to an animated end-of-round timer near
 * the end. Both updates arrive through static client events subscribed in Awake and released in
 * OnDestroy. The round-started event re-shows this object and stops the animated timer.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.StateMachine.States;
using MideRel.Extensions;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI
{
    public class RoundTimer : MonoBehaviour
    {
        [SerializeField, Tooltip("The text displaying the current round time")]
        private Text _timerText;

        [SerializeField]
        private AnimatedTimer _endOfRoundTimer;

        #region MonoBehaviour Methods

        private void Awake()
        {
            // Stays hidden until a round starts; the event subscriptions above still run while the
            // object is inactive.
            this.gameObject.SetActive(false);

            RoundTimeManager.RemainingTimeChangedOnClient += RoundTimeManagerOnRemainingTimeChangedOnClient;
            GameRunningState.RoundStartedClient += this.OnRoundStartedClient;
        }

        private void OnRoundStartedClient()
        {
            this.gameObject.SetActive(true);
            _endOfRoundTimer.StopTimer();
        }

        private void OnDestroy()
        {
            // These events are reached through their types, so unsubscribing here keeps them from
            // calling back into a destroyed object.
            RoundTimeManager.RemainingTimeChangedOnClient -= RoundTimeManagerOnRemainingTimeChangedOnClient;
            GameRunningState.RoundStartedClient -= this.OnRoundStartedClient;
        }

        #endregion

        private void RoundTimeManagerOnRemainingTimeChangedOnClient(int remainingTime)
        {
            // Inside the configured end-of-round window, and only while the game state is Running,
            // this display hides itself and the animated timer takes over.
            if (remainingTime <= MonoSingleton<GlobalConfigManager>.instance.EndOfRoundTimerDuration
                && Assets.Scripts.StateMachine.CobraStateMachine.Instance.GameState == Assets.Scripts.Types.GameStateType.Running)
            {
                this.gameObject.SetActive(false);
                _endOfRoundTimer.StartTimer();
            }
            else
            {
                // Only the Minutes and Seconds components are printed, each padded to two digits,
                // so 125 seconds becomes "02:05".
                TimeSpan timeSpan = TimeSpan.FromSeconds(remainingTime);
                _timerText.text = $"{timeSpan.Minutes.ToString().PadLeft(2, '0')}:{timeSpan.Seconds.ToString().PadLeft(2, '0')}";
            }
        }
    }
}
