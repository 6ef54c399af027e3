/*
 * Sets up the local unit's abilities for the kill exercise. The main ability's damage is
 * recalculated with 0, so only the secondary ability can finish the monster, and the secondary
 * ability's cooldown time is set to 3. The step resolves Success when the first monster unit dies,
 * and Fail if either ability cannot be found. It enables the secondary button and points at it.
 * Static tap-listening events from the artillery weapon then move the pointer onto the monster and
 * disable both ability buttons while a tap is awaited, and restore the button pointer and buttons
 * when listening ends.
 */
using Assets.Scripts.Abilities;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Tutorial.Popups;
using Assets.Scripts.Types;
using Assets.Scripts.Utils;
using Assets.Scripts.Weapons;
using RSG;
using UnityEngine;

namespace Assets.Scripts.Tutorial.Phases.Game_Phase_1
{
    /// <summary>
    /// Introduce the secondary ability and have the player kill the monster
    /// Overrides some of the ability damage to make it easier for the user to kill
    /// Overrides players abilities cooldown
    /// </summary>
    public class GamePhaseIntroduceSecondaryAbilityAndKillMonsterStep : TutorialStepBehaviour
    {
        private const float SECONDARY_ABILITY_OVERRIDE_COOLDOWN_TIME = 3;
        private const float MAIN_ABILITY_OVERRIDE_DAMAGE_AMOUNT = 0;
        
        private BaseUnit _targetDummy;

        protected override IPromise<StepResult> OnStepEnter()
        {
            Promise<StepResult> promise = new Promise<StepResult>();
            int mainAbilityIndex =
                AbilityUtil.GetMainAbilityIndex(PlayerControllerClient.Me.Unit.Type.IsArmyUnitType());
            int secondaryAbilityIndex =
                AbilityUtil.GetSecondaryAbilityIndex(PlayerControllerClient.Me.Unit.Type.IsArmyUnitType());
            
            // Sets the main ability damage to 0 from GamePhaseIntroduceMainAbilityAndDamageMonsterStep
            if (PlayerControllerClient.Me.Unit.Abilities.GetAbilityByIndex(mainAbilityIndex) is BaseDamageAbility damageAbility)
            {
                damageAbility.DynamicDamageAmount.RecalculateDamage(MAIN_ABILITY_OVERRIDE_DAMAGE_AMOUNT);
            }
            else
            {
                Debug.LogError($"Unable to get player's main ability");
                // There is no early return here, so the rest of the setup still runs after Fail is
                // resolved.
                promise.Resolve(StepResult.Fail);
            }

            // Sets the cooldown to SECONDARY_ABILITY_OVERRIDE_COOLDOWN_TIME for the secondary ability
            BaseAbility secondaryAbility =
                PlayerControllerClient.Me.Unit.Abilities.GetAbilityByIndex(secondaryAbilityIndex);
            // A null result from GetAbilityByIndex is the only failure case checked here; any
            // non-null ability gets the new cooldown time, whatever its type.
            if (secondaryAbility != null)
            {
                secondaryAbility.Cooldown.CooldownTime = SECONDARY_ABILITY_OVERRIDE_COOLDOWN_TIME;
            }
            else
            {
                Debug.LogError($"Unable to get player's secondary ability");
                promise.Resolve(StepResult.Fail);
            }
            
            _targetDummy = Assets.Scripts.Managers.UnitManager.MonsterUnits[0];
            // The dummy's death is the success condition; the lambda captures this call's local
            // promise, not a field.
            _targetDummy.Damageable.Died += (a) => promise.Resolve(StepResult.Success);

            #region UPDATE UI
            
            MonoSingleton<ControlManager>.instance.SetAbilityButton(secondaryAbilityIndex, true);
            MonoSingleton<TutorialUiPointers>.instance.ActivateUiPointer(HandpointerPositionType.SecondaryAbilityButton,
                HandpointerAnimationType.Click);
            // These events are static on the weapon type, so the subscription is per type rather
            // than per weapon instance; both handlers are detached in ClearEventsListeners.
            ActivatedTapArtilleryProjectileWeapon.OnTapListeningStartedClient += ActivatedTapArtilleryProjectileWeaponOnOnTapListeningStartedClient;
            ActivatedTapArtilleryProjectileWeapon.OnTapListeningEndedClient += ActivatedTapArtilleryProjectileWeaponOnOnTapListeningEndedClient;
            // The as cast yields null when the secondary ability is not this weapon type; in that
            // case no target is preset, and only the static events move the pointer.
            ActivatedTapArtilleryProjectileWeapon weapon = secondaryAbility as ActivatedTapArtilleryProjectileWeapon;
            if (weapon != null)
            {
                // Presets the weapon's target to the dummy's Damageable, the same object whose
                // Died event ends the step.
                weapon.SetTargetDamageable(_targetDummy.Damageable);
            }

            #endregion
            
            return promise;
        }

        private void ActivatedTapArtilleryProjectileWeaponOnOnTapListeningStartedClient(BaseUnit ownerBaseUnit)
        {
            // Follows the dummy's transform, so the click hint stays over the monster while the
            // player is expected to tap it.
            MonoSingleton<TutorialUiPointers>.instance.ActivateUiFollowPointer(_targetDummy.transform,
                HandpointerAnimationType.Click);
            // Both ability buttons are turned off while a tap on the target is awaited, and are
            // turned back on by the ended handler below.
            SetAbilityButtons(false);
        }
        
        private void ActivatedTapArtilleryProjectileWeaponOnOnTapListeningEndedClient(BaseUnit ownerBaseUnit)
        {
            MonoSingleton<TutorialUiPointers>.instance.ActivateUiPointer(HandpointerPositionType.SecondaryAbilityButton,
                HandpointerAnimationType.Click);
            SetAbilityButtons(true);
        }

        private void SetAbilityButtons(bool isActive)
        {
            // Casts the ability-type enum values to button indices, whereas OnStepEnter gets its
            // indices from AbilityUtil.
            MonoSingleton<ControlManager>.instance.SetAbilityButton((int)UnitAbilityType.Primary, isActive);
            MonoSingleton<ControlManager>.instance.SetAbilityButton((int)UnitAbilityType.Secondary, isActive);
        }

        protected override void OnStepExitSuccess()
        {
            MonoSingleton<TutorialUiPointers>.instance.StopHandpointerAnimation();
        }

        protected override void OnStepExitFailed()
        {
            MonoSingleton<TutorialUiPointers>.instance.StopHandpointerAnimation();
        }

        protected override void OnStepUpdate()
        {
        }

        protected override void ClearEventsListeners()
        {
            ActivatedTapArtilleryProjectileWeapon.OnTapListeningStartedClient -= ActivatedTapArtilleryProjectileWeaponOnOnTapListeningStartedClient;
            ActivatedTapArtilleryProjectileWeapon.OnTapListeningEndedClient -= ActivatedTapArtilleryProjectileWeaponOnOnTapListeningEndedClient;
        }
    }
}
