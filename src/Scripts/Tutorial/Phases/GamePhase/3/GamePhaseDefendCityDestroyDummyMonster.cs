/*
 * Tutorial step in which the invulnerable player must kill the dummy monster. The monster follows
 * at a minimum distance, marked by a world indicator and an on-screen announcement, and the step
 * resolves only when its Died event fires. When the ability in slot 0 is a Minigun or LaserBeam, a
 * small state machine guides the player. It first shows a click-and-hold pointer on the main
 * ability button, then a joystick swipe pointer once fire input arrives, and completes when the
 * monster takes damage. That state machine attaches and detaches the input and damage handlers as
 * its state changes, and ClearEventsListeners removes whatever is left.
 */
using System;
using Assets.Scripts.Abilities;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Tutorial.Popups;
using Assets.Scripts.Types;
using RSG;
using Tutorial.Indicators;
using UnityEngine;

namespace Tutorial.Phases.Game_Phase_3
{
    public class GamePhaseDefendCityDestroyDummyMonster : TutorialStepBehaviour
    {
        /// <summary>
        /// The slot whose ability type decides whether the click-and-hold guidance runs.
        /// </summary>
        private const int MAIN_ABILITY_INDEX = 0;
        
        [UnityEngine.Tooltip("The minimum range the dummy monster should keep from the player")]
        [UnityEngine.SerializeField]
        [UnityEngine.Range(10f, 30f)]
        private float _monsterMinimumDistanceFromPlayer = 15f;

        [UnityEngine.TextArea]
        [UnityEngine.SerializeField]
        private string _attackTheMonsterMessage = "ATTACK THE \nMONSTER!";

        private Promise<StepResult> _promise;
        private BaseUnit _dummyMonster;

        protected override IPromise<StepResult> OnStepEnter()
        {
            _promise = new Promise<StepResult>();
            PlayerControllerClient.Me.Unit.Damageable.SetInvulnerability(true);
            _dummyMonster = UnitManager.MonsterUnits[0];
            // The monster becomes damageable here, while the player stays invulnerable until the
            // step exits with success.
            _dummyMonster.Damageable.SetInvulnerability(false);
            _dummyMonster.Damageable.Died += OnDummyMonsterDied;
            MonoSingleton<TutorialIndicatorManager>.instance.CreateWorldIndicator(_dummyMonster.CameraController.CameraFollowTarget, 1f);

            BaseAbility mainAbility = PlayerControllerClient.Me.Unit.Abilities.GetAbilityByIndex(MAIN_ABILITY_INDEX);
            // For any other main ability type the state stays NotActive, so no PostInput or
            // Damaged handler is attached and only the Died event matters.
            if (mainAbility.Type == AbilityType.Minigun || mainAbility.Type == AbilityType.LaserBeam)
            {
                ActivateClickAndHoldPointerSequence(true);
            }

            TutorialUtil.SetUnitFollowTarget(_dummyMonster, PlayerControllerClient.Me.Unit.gameObject, _monsterMinimumDistanceFromPlayer);
            GameUIManager.instance.InGameAnnouncement.TryPlayMessage(_attackTheMonsterMessage, false);
            return _promise;
        }

        /// <summary>
        /// Starts at NotActive, the enum's default value, and moves one member at a time through
        /// ActivateClickAndHoldPointerSequence.
        /// </summary>
        private ClickAndHoldPointerState _clickAndHoldPointerState;

        private void ActivateClickAndHoldPointerSequence(bool proceed)
        {
            // Completed ignores every call, and stepping back from MainAbility is ignored, so once
            // started the state never falls back to NotActive.
            if (_clickAndHoldPointerState == ClickAndHoldPointerState.Completed || (_clickAndHoldPointerState == ClickAndHoldPointerState.MainAbility && !proceed))
            {
                return;
            }
            
            if (proceed)
            {
                // Example: moving forward from NotActive gives MainAbility, from MainAbility gives
                // Joystick, and from Joystick gives Completed.
                _clickAndHoldPointerState = _clickAndHoldPointerState + 1;
            }
            else
            {
                // Only reachable from Joystick, and it returns to MainAbility, which shows the
                // main ability pointer again.
                _clickAndHoldPointerState = _clickAndHoldPointerState - 1;
            }
            
            switch (_clickAndHoldPointerState)
            {
                case ClickAndHoldPointerState.NotActive:
                    break;
                case ClickAndHoldPointerState.MainAbility:
                    TutorialUiPointers.instance.ActivateUiPointer(HandpointerPositionType.MainAbilityButton, HandpointerAnimationType.ClickAndHold);
                    // Detaching before attaching keeps a single PostInput handler when MainAbility
                    // is re-entered from Joystick.
                    PlayerControllerClient.Me.Unit.PostInput -= UnitOnPostInput;
                    PlayerControllerClient.Me.Unit.PostInput += UnitOnPostInput;
                    break;
                case ClickAndHoldPointerState.Joystick:
                    TutorialUiPointers.instance.ActivateUiPointer(HandpointerPositionType.Joystick, HandpointerAnimationType.SwipeLeft);
                    // The same detach-then-attach keeps one Damaged handler each time Joystick is
                    // entered.
                    _dummyMonster.Damageable.Damaged -= OnDummyMonsterDamaged;
                    _dummyMonster.Damageable.Damaged += OnDummyMonsterDamaged;
                    break;
                case ClickAndHoldPointerState.Completed:
                    // Completion removes both handlers and the pointer; the step itself still
                    // waits for the Died event.
                    PlayerControllerClient.Me.Unit.PostInput -= UnitOnPostInput;
                    _dummyMonster.Damageable.Damaged -= OnDummyMonsterDamaged;
                    TutorialUiPointers.instance.StopHandpointerAnimation();
                    break;
                default:
                    // Not reached by the transitions above, since Completed returns early and
                    // MainAbility blocks going back; it only covers values outside the four
                    // members.
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void OnDummyMonsterDamaged(Damageable damageable)
        {
            ActivateClickAndHoldPointerSequence(true);
        }

        private void UnitOnPostInput(PlayerInputCommandInput playerInputCommandInput, bool b)
        {
            // Fire input while the main ability pointer is shown advances to the joystick pointer.
            if (playerInputCommandInput.IsFire1 && _clickAndHoldPointerState == ClickAndHoldPointerState.MainAbility)
            {
                ActivateClickAndHoldPointerSequence(true);
                return;
            }

            // Input carrying no data at all while the joystick pointer is shown steps back to the
            // main ability pointer.
            if (!playerInputCommandInput.DoesContainData && _clickAndHoldPointerState == ClickAndHoldPointerState.Joystick)
            {
                ActivateClickAndHoldPointerSequence(false);
            }
        }
        
        private void OnDummyMonsterDied(Damageable damageable)
        {
            _promise.Resolve(StepResult.Success);
        }

        protected override void OnStepExitSuccess()
        {
            TutorialUiPointers.instance.StopHandpointerAnimation();
            MonoSingleton<TutorialIndicatorManager>.instance.DestroyAllIndicators();
            // The player becomes damageable again only on success; a failed exit leaves
            // invulnerability on.
            PlayerControllerClient.Me.Unit.Damageable.SetInvulnerability(false);
        }

        protected override void OnStepExitFailed()
        {
            //Empty
        }

        protected override void OnStepUpdate()
        {
            //Empty
        }

        protected override void ClearEventsListeners()
        {
            if (_dummyMonster != null && _dummyMonster.Damageable != null)
            {
                _dummyMonster.Damageable.Died -= OnDummyMonsterDied;
                _dummyMonster.Damageable.Damaged -= OnDummyMonsterDamaged;
            }

            // The PostInput handler is detached only while the local player and its unit still
            // exist.
            if (PlayerControllerClient.Me != null && PlayerControllerClient.Me.Unit != null)
            {
                PlayerControllerClient.Me.Unit.PostInput -= UnitOnPostInput;
            }
        }

        /// <summary>
        /// Transitions add or subtract one, so the order of these members defines the guidance
        /// sequence.
        /// </summary>
        private enum ClickAndHoldPointerState
        {
            NotActive,
            MainAbility,
            Joystick,
            Completed
        }
    }
}
