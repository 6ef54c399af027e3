/*
 * A tutorial step in which the player's monster must wipe out a spawned army of dummy helicopters
 * and soldiers, helped by an enabled ability button and a hand pointer. Each bot's Died handler
 * removes that bot from _tutorialBots. When the list empties, FinalizeStep waits
 * _armyKillWaitTime, stops the pointer and resolves Success. Every update re-plays the
 * announcement on its interval and shows or hides the pointer according to the ability's cooldown.
 * On success exit the cached closest portal is killed and the current objective barrier is
 * removed.
 */
using System.Collections.Generic;
using Assets.Scripts.Abilities;
using Assets.Scripts.Managers;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Tutorial.Popups;
using Assets.Scripts.Units;
using Assets.Scripts.World;
using RSG;
using UnityEngine;

namespace Tutorial.Phases.Game_Phase_4
{
    public class GamePhasePlayMonsterDestroyArmyUsingAbility : TutorialStepBehaviour
    {
        #region Fields
        
        [SerializeField][Tooltip("The amount of Helicopter bot units we should spawn")]
        private int _amountOfHelicopterBots = 3;
        
        [SerializeField][Tooltip("The amout of Soldier bot units we should spawn")]
        private int _amountOfSoldierBots = 3;

        [Tooltip("The handpointer ability button position type")][SerializeField]
        private HandpointerPositionType _handpointerPositionType;
        
        [SerializeField][Tooltip("The time to wait after killing the army units before proceeding to next step")]
        private float _armyKillWaitTime = 1f;

        /// <summary>
        /// The living bots. It is emptied only by Died handlers, and reaching zero is what ends the
        /// step.
        /// </summary>
        private List<BaseUnit> _tutorialBots;
        
        [SerializeField][Tooltip("The time to wait before re-displaying the announcement message")][Range(5f, 20f)]
        private float _showMessageWaitTimeInterval = 10f;
        
        [SerializeField][TextArea] private string _attackTheArmyMessage = "<size=75>ATTACK THE ARMY!</size>";
        
        /// <summary>
        /// Holds a Time.time timestamp of the last announcement, starting at 0.
        /// </summary>
        private float _timeSinceLastDisplayedMessage;
        /// <summary>
        /// Prevents ActivateUiPointer and StopHandpointerAnimation from being called every frame.
        /// </summary>
        private bool _isPointerShown;
        /// <summary>
        /// Null when no ability index is found for _handpointerPositionType. In that case no
        /// ability is fetched, no button is enabled, and the pointer is never shown.
        /// </summary>
        private int? _abilityButtonIndex;
        private BaseAbility _ability;
        private Portal _closestPortal;

        #endregion

        #region Event Handlers

        protected override IPromise<StepResult> OnStepEnter()
        {
            // Kept local and captured by the Died lambdas through FinalizeStep, not stored in a
            // field.
            var promise = new Promise<StepResult>();
            // Cached at entry so DestroyPortal on exit acts on this same portal.
            _closestPortal = PortalsManager.Instance.CachedClostestPortal;

            _abilityButtonIndex = TutorialUtil.GetHandpointerAbilityIndex(_handpointerPositionType);
            if (_abilityButtonIndex != null)
            {
                _ability = PlayerControllerClient.Me.Unit.Abilities.GetAbilityByIndex(_abilityButtonIndex.Value);
                MonoSingleton<ControlManager>.instance.SetAbilityButton(_abilityButtonIndex.Value, true);
            }

            _tutorialBots = new List<BaseUnit>();
            for (int index = 0; index < _amountOfHelicopterBots; index++)
            {
                var helicopterBot = TutorialUtil.SpawnDummyUnit(UnitType.DummyHelicopter, true);
                _tutorialBots.Add(helicopterBot);
                // Each lambda captures the bot declared inside its own iteration, so a death
                // removes exactly that bot.
                helicopterBot.Damageable.Died += (d) =>
                {
                    _tutorialBots.Remove(helicopterBot);
                    // With the defaults, three helicopters plus three soldiers, the sixth death
                    // finalizes the step. If both counts are zero, no handler exists to reach this
                    // point.
                    if (_tutorialBots.Count == 0)
                    {
                        FinalizeStep(promise);
                    }
                };
            }

            for (int index = 0; index < _amountOfSoldierBots; index++)
            {
                var soldierBot = TutorialUtil.SpawnDummyUnit(UnitType.DummySoldier, true);
                _tutorialBots.Add(soldierBot);
                soldierBot.Damageable.Died += (d) =>
                {
                    _tutorialBots.Remove(soldierBot);
                    if (_tutorialBots.Count == 0)
                    {
                        FinalizeStep(promise);
                    }
                };
            }
                
            TryPlayMessage();
            PlayIndicationOnUnits();
            return promise;
        }

        private void FinalizeStep(Promise<StepResult> promise)
        {
            // Gives a short pause after the last kill before the pointer is stopped and the step
            // succeeds.
            WaitFor(_armyKillWaitTime).Done(() =>
            {
                MonoSingleton<TutorialUiPointers>.instance.StopHandpointerAnimation();
                promise.Resolve(StepResult.Success);
            });
        }

        private void TryActivateHandpointerOnAbilityButton()
        {
            // With no ability index, or with the ability cooling down, any shown pointer is
            // hidden. Otherwise it is shown once and left running.
            if (_abilityButtonIndex == null || !_ability.Cooldown.IsReady)
            {
                TryStopHandpointer();
                return;
            }
            
            if (_isPointerShown) return;
            _isPointerShown = true;
            MonoSingleton<TutorialUiPointers>.instance.ActivateUiPointer(_handpointerPositionType, HandpointerAnimationType.Click);
        }

        private void TryStopHandpointer()
        {
            if (!_isPointerShown) return;
            _isPointerShown = false;
            MonoSingleton<TutorialUiPointers>.instance.StopHandpointerAnimation();
        }

        private void DestroyPortal()
        {
            // Does nothing when no portal was cached or its building is already dead.
            // Invulnerability is cleared before the kill.
            if (_closestPortal == null || !_closestPortal.Building.Damageable.IsAlive)
                return;
            
            _closestPortal.Building.Damageable.SetInvulnerability(false);
            _closestPortal.Building.Damageable.Kill(false);
        }

        private void PlayIndicationOnUnits()
        {
            for (int index = 0; index < _tutorialBots.Count; index++)
            {
                BaseUnit bot = _tutorialBots[index];
                // Bots without a living damageable or an indication controller get no indication.
                if (bot.Damageable == null || !bot.Damageable.IsAlive || bot.Damageable.HitIndicationController == null)
                    continue;
                
                bot.Damageable.HitIndicationController.PlayIndicationLooped(5, 0f, true);
                // This second Died subscription stops that bot's looped indication when it dies.
                bot.Damageable.Died += d =>
                {
                    bot.Damageable.HitIndicationController.Stop();
                };
            }
        }
        
        private void TryPlayMessage()
        {
            // For example, with a 10-second interval, a message last shown at 35 is skipped at 42
            // and replayed at 45. Because the timestamp starts at 0, the call on entry plays only
            // once Time.time has reached the interval.
            if (Time.time - _timeSinceLastDisplayedMessage < _showMessageWaitTimeInterval)
                return;

            _timeSinceLastDisplayedMessage = Time.time;
            MonoSingleton<GameUIManager>.instance.InGameAnnouncement.TryPlayMessage(_attackTheArmyMessage, false);
        }

        protected override void OnStepExitSuccess()
        {
            DestroyPortal();
            // Opens the way that the current objective barrier was blocking once the army is gone.
            ObjectiveBarrier.RemoveCurrentBarrier();
            MonoSingleton<TutorialUiPointers>.instance.StopHandpointerAnimation();
        }

        protected override void OnStepExitFailed()
        {
            
        }

        protected override void OnStepUpdate()
        {
            // Runs every frame, and both calls are throttled by their own checks.
            TryPlayMessage();
            TryActivateHandpointerOnAbilityButton();
        }

        protected override void ClearEventsListeners()
        {
            
        }
        #endregion
        
    }
}
