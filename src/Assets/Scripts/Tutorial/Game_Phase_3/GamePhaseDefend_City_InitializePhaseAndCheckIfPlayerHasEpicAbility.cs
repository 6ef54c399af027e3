/*
 * Prepares the defend-the-city phase and decides whether the tutorial can offer an ability of the
 * chosen rarity. On entry it registers every hero building for health and death events and spawns
 * the dummy monster with the configured health, speed multiplier and a TutorialHealthController.
 * It also sets the player respawn time and stores the first matching ability in the
 * TutorialDataManager for later steps. The step then waits for the armory to become visible. At
 * that point it forces Soldier as the selected unit type, locks the select button, and resolves
 * Success if an ability was found or Fail if not. Independently, the building handlers make the
 * last remaining hero building invulnerable once its life ratio drops below 0.3.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Abilities;
using Assets.Scripts.Lobby.Armory;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using Assets.Scripts.Utils;
using RSG;
using Types;
using UnityEngine;

namespace Tutorial.Phases.Game_Phase_3
{
    public class GamePhaseDefendCityInitializePhaseAndCheckIfPlayerHasEpicAbility : TutorialStepBehaviour
    {
        /// <summary>
        /// Passed to GlobalConfigManager.UpdatePlayerRespawnTime on entry.
        /// </summary>
        [Tooltip("Player respawn time"), Range(0, 10), SerializeField] private int _playerRespawnTime = 7;
        /// <summary>
        /// Has no initializer, so it is 0 unless set in the inspector; Range only limits the
        /// inspector slider.
        /// </summary>
        [Tooltip("The monster's health"), Range(50, 1500), SerializeField] private float _monsterHealthAmount;
        [Tooltip("The ability rarity type we're looking for"), SerializeField] private AbilityRarityType _selectedAbilityRarityType = AbilityRarityType.Rare;
        /// <summary>
        /// Searched in array order, and the first unit type with a matching ability wins; e.g. if
        /// Soldier has one, Helicopter is never checked.
        /// </summary>
        [Tooltip("The tutorial unit types we check against"), SerializeField] private UnitType[] _tutorialUnitTypes = {UnitType.Soldier, UnitType.Helicopter};
        /// <summary>
        /// Defaults to the same 0.3 ratio that guards the last hero building.
        /// </summary>
        [Tooltip("The monster's minimum allowed health ratio"), Range(0, 1), SerializeField] private float _monsterMinimumAllowedHealthRatio = HERO_BUILDING_MINIMUM_ALLOWED_HEALTH_RATIO;
        [Tooltip("The monster's base movement speed multiplier"), Range(0.5f, 3), SerializeField] private float _monsterBaseMovementSpeedMultiplier = 1.5f;
        
        /// <summary>
        /// Hero buildings that have not died yet; its count drives the last-building
        /// invulnerability rule.
        /// </summary>
        private readonly List<Building> _heroBuildings = new List<Building>();
        private Promise<StepResult> _promise;
        private const float HERO_BUILDING_MINIMUM_ALLOWED_HEALTH_RATIO = 0.3f;
        
        protected override IPromise<StepResult> OnStepEnter()
        {
            _promise = new Promise<StepResult>();

            // Static event, subscribed first; it is the only thing that resolves this step.
            ArmoryUiManager.VisibilityChanged += OnArmoryVisibilityChanged;

            InitializeHeroBuildings();
            SpawnDummyMonster();
            
            MonoSingleton<GlobalConfigManager>.instance.UpdatePlayerRespawnTime(_playerRespawnTime);
            PlayerControllerClient.Me.ServerController.UnitSelectionControllerServer.TryShowUnitSelectionToClient(false);

            // Computed once at entry and read later by the epic ability selection step; null means
            // no unit type offers that rarity.
            MonoSingleton<TutorialFlowManager>.instance.TutorialDataManager.AvailableEpicAbilityMetadata = GetAbilityWithRarityInUnitTypes(_tutorialUnitTypes, _selectedAbilityRarityType);
            
            return _promise;
        }

        private void InitializeHeroBuildings()
        {
            var buildings = FindObjectsOfType<Building>();
            foreach (var building in buildings)
            {
                if (building.DestructionValueType != DestructionValueType.Hero)
                    continue;
                
                _heroBuildings.Add(building);

                building.Damageable.HealthChanged += HeroBuildingHealthChanged;
                building.Damageable.Died += HeroBuildingsOnDied;
            }
        }

        private void HeroBuildingsOnDied(Damageable damageable)
        {
            damageable.HealthChanged -= HeroBuildingHealthChanged;
            damageable.Died -= HeroBuildingsOnDied;
            
            // After removal the count reflects survivors. With three buildings, the second death
            // leaves one, and that one is checked right away, since it might already be below 0.3
            // and would otherwise wait for its next health change.
            _heroBuildings.Remove(damageable.Building);
            
            // We set the last hero building as invulnerable so that we can do a clean transition between phases
            if (_heroBuildings.Count == 1) 
                TrySetupHeroBuildingAsInvulnerable(_heroBuildings[0]);
        }

        /// <summary>
        /// Every health change of a registered building re-runs the check; the new health value
        /// itself is not used.
        /// </summary>
        private void HeroBuildingHealthChanged(Damageable damageable, float f)
        {
            TrySetupHeroBuildingAsInvulnerable(damageable.Building);
        }

        private void TrySetupHeroBuildingAsInvulnerable(Building building)
        {
            // All three conditions must hold: at most one building left, a life ratio strictly
            // below 0.3, and not yet invulnerable. A last building at 0.25 qualifies; one at
            // exactly 0.3 does not. Unsubscribing the health handler stops further checks, while
            // the Died handler stays attached.
            var shouldSetHeroBuildingAsInvulnerable = _heroBuildings.Count <= 1 && building.Damageable.LifeRatio < HERO_BUILDING_MINIMUM_ALLOWED_HEALTH_RATIO && !building.Damageable.IsInvulnerable;
            if (!shouldSetHeroBuildingAsInvulnerable)
                return;
            
            building.Damageable.HealthChanged -= HeroBuildingHealthChanged;
            building.Damageable.SetInvulnerability(true);
        }

        private void SpawnDummyMonster()
        {
            // The monster's life is initialised under the Army meta type with the configured
            // amount, and its base speed is overridden by the multiplier. The added
            // TutorialHealthController receives the minimum health ratio and is disabled again in
            // the attack-on-hero-buildings step.
            var monsterDummyUnit = TutorialUtil.SpawnDummyUnit(UnitType.DummyMonster);
            monsterDummyUnit.Damageable.InitDynamicLife(UnitMetaType.Army, _monsterHealthAmount);
            monsterDummyUnit.MovementController.OverrideBaseMovementSpeedMultiplier(_monsterBaseMovementSpeedMultiplier, true);
            
            var monsterHealthController = monsterDummyUnit.gameObject.AddComponent<TutorialHealthController>();
            monsterHealthController.Setup(_monsterMinimumAllowedHealthRatio);
        }

        private void OnArmoryVisibilityChanged(bool isVisible)
        {
            // Only the armory becoming visible matters; hiding it is ignored.
            if (!isVisible)
                return;

            ArmoryUiManager.instance.ForceSelectedUnitType(UnitType.Soldier);
            ArmoryUiManager.instance.SetSelectButtonInteractability(false);
            
            // The outcome depends only on whether the ability search at entry found something.
            _promise.Resolve(MonoSingleton<TutorialFlowManager>.instance.TutorialDataManager.AvailableEpicAbilityMetadata != null
                ? StepResult.Success
                : StepResult.Fail);
        }

        protected override void OnStepExitSuccess()
        {
        }

        protected override void OnStepExitFailed()
        {
        }

        protected override void OnStepUpdate()
        {
        }

        protected override void ClearEventsListeners()
        {
            ArmoryUiManager.VisibilityChanged -= OnArmoryVisibilityChanged;
        }

        /// <summary>
        /// Returns the first non-null result across the unit types in array order, or null when
        /// none match or the array is empty.
        /// </summary>
        private DynamicAbilityMetadata GetAbilityWithRarityInUnitTypes(UnitType[] unitTypes,
            AbilityRarityType abilityRarityType)
        {
            var unitTypesLength = unitTypes.Length;
            for (var i = 0; i < unitTypesLength; i++)
            {
                var unitType = unitTypes[i];

                var ability = AbilityUtil.GetFirstOrDefaultAvailableAbilityWithRarity(unitType, abilityRarityType);
                if (ability == null)
                    continue;

                return ability;
            }

            return null;
        }
    }
}
