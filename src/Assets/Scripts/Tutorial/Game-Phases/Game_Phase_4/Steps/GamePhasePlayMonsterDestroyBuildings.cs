/*
 * A tutorial step that requires the monster to destroy a share of the scene's buildings of one
 * destruction value type. On entry it gathers every matching Building, subscribes to each one's
 * death, and records the starting count. Each death removes that building and checks whether the
 * remaining fraction has fallen to 1 minus the target percentage, resolving Success once. The
 * update loop repeats the announcement and the building hit indications on their intervals. It
 * also shows a joystick swipe pointer after the player has gone a while without movement input,
 * and any movement input hides it.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Tutorial.Popups;
using RSG;
using UnityEngine;

namespace Tutorial.Phases.Game_Phase_4
{
    public class GamePhasePlayMonsterDestroyBuildings : TutorialStepBehaviour
    {
        #region Fields
        
        [Tooltip("The time to wait before re-showing the pointer in case the user did not move")][SerializeField]
        private float _showPointerWaitTimeInterval = 3f;
        
        [Tooltip("The time to wait before re-activating the indication animation on the buildings")][SerializeField][Range(0.5f, 10f)]
        private float _playIndicationOnBuildingsInterval = 2f;
        
        [Tooltip("The delay factor we should muliply according to the building relative x position when playing the indication animation")][SerializeField]
        private float _buildingIndicationDelayFactor = 3f;

        /// <summary>
        /// The default of 0.75 resolves the step once at most 25% of the original buildings remain.
        /// </summary>
        [SerializeField][Tooltip("The percentage of buildings to destroy in order to resolve this step")][Range(0f, 1f)]
        private float _percentageOfBuildingsOfDestructionTypeToDestroyToResolveStep = 0.75f;
        
        [SerializeField][Tooltip("The time to wait before re-displaying the announcement message")][Range(5f, 20f)]
        private float _showMessageWaitTimeInterval = 10f;
        
        [SerializeField][Tooltip("The destroy buildings announcement message")][TextArea]
        private string _destroyBuildingsMessage;
        
        [SerializeField][Tooltip("The destruction value type of the buildings we wish to destroy")]
        private Types.DestructionValueType _destructionTypeOfBuildingsToDetroy;
        
        /// <summary>
        /// Fixed at entry as the denominator, while _activeBuildings shrinks.
        /// </summary>
        private int _originalBuildingCount;
        
        /// <summary>
        /// Set to null after resolving, so later deaths cannot resolve it again.
        /// </summary>
        private Promise<StepResult> _promise;
        private List<Building> _activeBuildings;

        private bool _isPointerShown;
        /// <summary>
        /// A Time.time timestamp of the last movement input, starting at 0.
        /// </summary>
        private float _timeSinceLastMovementData;
        private float _timeSinceLastPlayIndicationOnBuildings;

        private float _timeSinceLastDisplayedMessage;

        #endregion

        #region Event Handlers

        protected override IPromise<StepResult> OnStepEnter()
        {
            _promise = new Promise<StepResult>();

            PlayerControllerClient.Me.Unit.PostInput += UnitOnPostInput;

            _activeBuildings = new List<Building>();
            // Only buildings whose DestructionValueType matches are tracked and subscribed. All
            // others are ignored.
            foreach (var building in FindObjectsOfType<Building>())
            {
                if (building.DestructionValueType != _destructionTypeOfBuildingsToDetroy) continue;
                _activeBuildings.Add(building);
                building.Damageable.Died += DamageableOnDied;
            }

            _originalBuildingCount = _activeBuildings.Count;

            TryPlayMessage();
            TryPlayIndicationOnBuildings();
            return _promise;
        }

        private void TryPlayMessage()
        {
            if (Time.time - _timeSinceLastDisplayedMessage < _showMessageWaitTimeInterval)
                return;
            
            _timeSinceLastDisplayedMessage = Time.time;
            MonoSingleton<GameUIManager>.instance.InGameAnnouncement.TryPlayMessage(_destroyBuildingsMessage, false);
        }

        private void DamageableOnDied(Damageable damageable)
        {
            // Relies on the damageable's Building back-reference to find the entry to remove.
            _activeBuildings.Remove(damageable.Building);
            CheckIfCanResolveStep();
        }

        private void CheckIfCanResolveStep()
        {
            if (_promise == null)
                return;
            
            // Only reached through a tracked building's Died handler, so _originalBuildingCount is
            // at least 1. The ratio is the fraction still standing. For example, 2 of 8 left gives
            // 0.25, which is ≤ 1 − 0.75, so the step resolves.
            float deadRatio = (float)_activeBuildings.Count / _originalBuildingCount;
            bool hasReachedDestructionTarget = deadRatio <= (1 - _percentageOfBuildingsOfDestructionTypeToDestroyToResolveStep);
            if (!hasReachedDestructionTarget)
                return;
                
            _promise.Resolve(StepResult.Success);
            _promise = null;
        }

        private void TryPlayIndicationOnBuildings()
        {
            if (Time.time - _timeSinceLastPlayIndicationOnBuildings < _playIndicationOnBuildingsInterval)
                return;
            
            // Dead buildings are already removed by DamageableOnDied, and the alive check below
            // covers any that are left.
            int count = _activeBuildings.Count;
            float lastSegmentLength = SegmentManager.GetLastSegmentLength();
            
            for (int index = 0; index < count; index++)
            {
                Building building = _activeBuildings[index];
                if (building.Damageable == null || !building.Damageable.IsAlive || building.Damageable.HitIndicationController == null)
                    continue;

                // The delay scales with the building's x position relative to the last segment
                // length. For example, x = 50 with a length of 100 gives 0.5 × 3 = 1.5, so the
                // indications start in a sweep along x.
                float diffFactor = building.transform.position.x / lastSegmentLength;
                building.Damageable.HitIndicationController.PlayIndicationLooped(1, diffFactor * _buildingIndicationDelayFactor, false);
            }

            // Stamped after the loop, so the next pass waits the full interval from now.
            _timeSinceLastPlayIndicationOnBuildings = Time.time;
        }

        private void UnitOnPostInput(PlayerInputCommandInput input, bool isFirstExecution)
        {
            // Only inputs carrying movement data reset the idle timer and hide the pointer.
            if (!input.HasMovementData) return;
            _timeSinceLastMovementData = Time.time;
            TryHidePointer();
        }

        private void TryHidePointer()
        {
            if (!_isPointerShown) return;
            MonoSingleton<TutorialUiPointers>.instance.StopHandpointerAnimation();
            _isPointerShown = false;
        }

        private void TryShowPointer()
        {
            // For example, with an interval of 3 and last movement at 10, no pointer appears at
            // 12, and it appears at 13. Since the timestamp starts at 0, the pointer can show on
            // the first update before any input.
            if (_isPointerShown || Time.time - _timeSinceLastMovementData < _showPointerWaitTimeInterval)
                return;

            MonoSingleton<TutorialUiPointers>.instance.ActivateUiPointer(HandpointerPositionType.Joystick, HandpointerAnimationType.SwipeRight);
            _isPointerShown = true;
        }

        protected override void OnStepExitSuccess()
        {
            MonoSingleton<TutorialUiPointers>.instance.StopHandpointerAnimation();
        }

        protected override void OnStepExitFailed()
        {
            
        }

        protected override void OnStepUpdate()
        {
            TryShowPointer();
            TryPlayMessage();
            TryPlayIndicationOnBuildings();
        }

        protected override void ClearEventsListeners()
        {
            // The guard covers the player or its unit already being gone when listeners are
            // cleared.
            if (PlayerControllerClient.Me == null || PlayerControllerClient.Me.Unit == null)
                return;
            
            PlayerControllerClient.Me.Unit.PostInput -= UnitOnPostInput;
        }
        #endregion
    }
}
