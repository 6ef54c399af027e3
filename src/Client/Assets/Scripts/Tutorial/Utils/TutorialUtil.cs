using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Tutorial.Popups;
using Assets.Scripts.Units;
using Assets.Scripts.Utils;
using Cobra.Script.UI.Animation;
using UnityEngine;

namespace Tutorial {
    /// <summary>
    /// Static helpers for tutorial steps: spawning training units, steering their TutorialAI, and
    /// showing hand pointers.
    /// </summary>
    public static class TutorialUtil {
        /// <summary>
        /// Shared by every caller. It only tracks pointers shown and hidden through TryShowPointer
        /// and TryHidePointer.
        /// </summary>
        private static bool _isPointerShown;

        /// <summary>
        /// Spawns a dummy unit to train on
        /// </summary>
        public static BaseUnit SpawnDummyUnit(UnitType unitType, bool shouldAnimateSpawn = true)
        {
            // A non-tutorial type logs an error and returns null instead of throwing, so callers
            // must null-check.
            if (!unitType.IsTutorialUnitType())
            {
                Debug.LogErrorFormat("Tried to spawn: {0}, but this unit is not of tutorial type", unitType);
                return null;
            }
            
            UnitType nonDummyUnitType;
            string unitName;
            switch (unitType)
            {
                case UnitType.DummySoldier:
                    nonDummyUnitType = UnitType.Soldier;
                    unitName = "Training Soldier";
                    break;
                case UnitType.DummyHelicopter:
                    nonDummyUnitType = UnitType.Helicopter;
                    unitName = "Training Helicopter";
                    break;
                case UnitType.DummyMonster:
                    nonDummyUnitType = UnitType.Bruiser;
                    unitName = "Training Monster";
                    break;
                default:
                    // Reached only by a tutorial type with no case here. Any new dummy type needs
                    // its own case.
                    throw new System.ArgumentOutOfRangeException("unitType", unitType, null);
            }

            // The loadout is built for the matching regular type, e.g. DummySoldier gets a Soldier
            // loadout. The prefab spawned is still the dummy type.
            var emptyLoadout = new UnitEquippedItems(nonDummyUnitType);
            
            var spawnedDummyUnit = 
                UnitSpawnUtil.SpawnUnitPrefab(unitType, null, emptyLoadout, unitName);

            // Check that we want the unit to have entrance animation into the battle
            if (shouldAnimateSpawn)
            {
                spawnedDummyUnit.VisualController.TryAnimateSpawn();    
            } 
            else if (spawnedDummyUnit.Type == UnitType.DummyMonster)
            {
                // [NOTE] This is a bit a hacky hotfix solution, where in the tutorial results screen, a monster that walks up the mountain doesn't animate, yet it does have special ability FX that needs to demonstrated
                if (spawnedDummyUnit.VisualController.BaseUnitModel is MonsterModel monsterModel) 
                {
                    monsterModel.SetMeshVisibility(true);
                }
                   
            }
            
            return spawnedDummyUnit;
        }

        /// <summary>
        /// Sets the dummy's target, returns null if dummy does not contain a TutorialAI component
        /// </summary>
        public static TutorialAI SetUnitAttackTarget(BaseUnit unit, Damageable targetDamageable, float targetHealth)
        {
            // Null here means an error was already logged: the unit was null or had no TutorialAI.
            var dummyEntityTutorialAttackState = GetTutorialAi(unit);

            if (dummyEntityTutorialAttackState == null)
            {
                return null;
            }

            // The target is assigned before the behavior state switches. The follow and go-to
            // helpers keep the same order.
            dummyEntityTutorialAttackState.SetAttackTarget(targetDamageable, targetHealth);
            dummyEntityTutorialAttackState.SetBehaviorState(BotBehavior.Attack);

            return dummyEntityTutorialAttackState;
        }
        
        /// <summary>
        /// Sets the dummy's target, returns null if dummy does not contain a TutorialAI component
        /// </summary>
        public static TutorialAI SetUnitFollowTarget(BaseUnit unit, GameObject followTarget, float minimumDistance)
        {
            var dummyEntityTutorialAttackState = GetTutorialAi(unit);

            if (dummyEntityTutorialAttackState == null)
            {
                return null;
            }

            dummyEntityTutorialAttackState.SetFollowTarget(followTarget, minimumDistance);
            dummyEntityTutorialAttackState.SetBehaviorState(BotBehavior.Follow);

            return dummyEntityTutorialAttackState;
        }

        /// <summary>
        /// Sets the dummy's target, returns null if dummy does not contain a TutorialAI component
        /// </summary>
        public static TutorialAI SetUnitGoToTarget(BaseUnit unit, Vector3 targetPosition)
        {
            var dummyEntityTutorialAttackState = GetTutorialAi(unit);

            if (dummyEntityTutorialAttackState == null)
            {
                return null;
            }

            dummyEntityTutorialAttackState.SetTarget(targetPosition);
            dummyEntityTutorialAttackState.SetBehaviorState(BotBehavior.GoTo);
            
            return dummyEntityTutorialAttackState;
        }

        /// <summary>
        /// Sets the behavior of a dummy entity to IDLE, returns null if dummy does not contain a TutorialAI component
        /// </summary>
        public static TutorialAI SetUnitIdle(BaseUnit unit)
        {
            var dummyEntityTutorialAttackState = GetTutorialAi(unit);

            if (dummyEntityTutorialAttackState == null)
            {
                return null;
            }

            dummyEntityTutorialAttackState.SetBehaviorState(BotBehavior.Idle);

            return dummyEntityTutorialAttackState;
        }

        /// <summary>
        /// Retrieves the TutorialAI component from the base unit, returns null if baseUnit does not contain TutorialAI component
        /// </summary>
        public static TutorialAI GetTutorialAi(BaseUnit baseUnit)
        {
            if (baseUnit == null)
            {
                Debug.LogError("Unable to GetTutorialAi because BaseUnit is null");
                return null;
            }
            
            var dummyEntityTutorialAttackState = baseUnit.GetComponent<TutorialAI>();
            
            if (dummyEntityTutorialAttackState == null)
            {
                Debug.LogError($"Unable to SetDummyMonsterBehaviour because there is no TutorialAI component on the monster unit", baseUnit.gameObject);
                return null;
            }

            return dummyEntityTutorialAttackState;
        }

        /// <summary>
        /// Maps ability button positions to indices: main 0, secondary 1, tertiary 2. Any other
        /// position logs an error and returns null.
        /// </summary>
        public static int? GetHandpointerAbilityIndex(HandpointerPositionType handpointerPositionType) {
            if (handpointerPositionType == HandpointerPositionType.MainAbilityButton) {
                return 0;
            } else if (handpointerPositionType == HandpointerPositionType.SecondaryAbilityButton) {
                return 1;
            } else if (handpointerPositionType == HandpointerPositionType.TertiaryAbilityButton) {
                return 2;
            }

            Debug.LogErrorFormat("handpointerPositionType: {0} is not an ability button handpointer position type",
                handpointerPositionType);
            return null;
        }

        public static void TryShowPointer(HandpointerPositionType handpointerPositionType,
            HandpointerAnimationType handpointerAnimation, float timeSinceLastValidInputData, float showPointerInterval) {

            // The parameter is used as the Time.time of the last valid input. Example: input at 10
            // s with a 3 s interval shows no pointer before 13 s.
            if (_isPointerShown || (Time.time - timeSinceLastValidInputData) < showPointerInterval) {
                return;
            }

            MonoSingleton<TutorialUiPointers>.instance.ActivateUiPointer(handpointerPositionType,
                handpointerAnimation);
            // Set after activation, so calling this every frame starts the pointer once and not
            // again until TryHidePointer.
            _isPointerShown = true;
        }

        public static void TryHidePointer() {

            // A no-op when no pointer was shown here, so calling it every frame does not keep
            // stopping the animation.
            if (!_isPointerShown) {
                return;
            }

            MonoSingleton<TutorialUiPointers>.instance.StopHandpointerAnimation();
            _isPointerShown = false;
        }
    }
}
