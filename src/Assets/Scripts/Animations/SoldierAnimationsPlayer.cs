/*
 * Links a soldier's first ability button to its weapon's muzzle particles, taking the weapon from
 * the first entry of BaseAbilityModels in Awake.
 */
using Assets.Scripts;
using Assets.Scripts.Utils.UnitAnimations;

public class SoldierAnimationsPlayer : UnitAnimationsPlayer {
    private BaseWeaponModel _m16Ability;

    protected override void Awake() {
        base.Awake();

        // The as-cast leaves this null if the first model is not a BaseWeaponModel.
        _m16Ability = BaseAbilityModels[0] as BaseWeaponModel;
    }

    protected override void OnAbilityButtonClicked(int abilityIndex) {
        // Only index 0 is handled; clicks on any other ability index do nothing here.
        switch (abilityIndex) {
            case 0:
                FireM16Ability();
                break;
        }
    }

    private void FireM16Ability() {
        _m16Ability.ActivateMuzzleParticleSystems(0f);
    }
}
