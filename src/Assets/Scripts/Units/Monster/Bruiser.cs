/*
 * Plays the Bruiser monster's fire-breath animation on clients, driven by its flamethrower
 * ability. Once the client starts, each registered ability is checked, and a
 * DurationFlamethrowerWeapon is kept and hooked. Activating its client effects sets the animator's
 * Fire flag, and the flag clears after StartDelay plus Duration or when the unit dies. Destroy
 * unhooks both handlers.
 */
using Assets.Scripts.Abilities;
using Assets.Scripts.Data;
using Assets.Scripts.Managers;
using Assets.Scripts.Utils;
using Assets.Scripts.Weapons;
using UnityEngine;
using UnityEngine.Networking;
using Beebyte.Obfuscator;
using CobraNewtonsoft.Json;

[JsonObject(MemberSerialization.OptIn)]
[Skip]
public class Bruiser : BaseMonster
{
    private DurationFlamethrowerWeapon _ability;

    public override void OnStartClient()
    {
        base.OnStartClient();
        
        Abilities.AbilityRegisteredHandler(OnAbilityRegistered);
    }

    private void OnAbilityRegistered(BaseAbility ability, int index)
    {
        var flamethrower = ability as DurationFlamethrowerWeapon;

        if (flamethrower == null)
        {
            return;
        }

        _ability = flamethrower;
        // Only the last registered flamethrower is kept, and both of its handlers are removed in
        // OnInternalDestroy.
        _ability.ActivatedClientEffects += ActivateMonsterFireBreathAnimation;
        Damageable.Died += DeactivateMonsterFireBreathAnimation;
    }

    [Client]
    private void ActivateMonsterFireBreathAnimation()
    {
        // Fire stays on for the whole cast: with StartDelay 0.5 and Duration 2, it is cleared 2.5
        // later.
        VisualController.ModelAnimator.TrySetBool(AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.Fire], true);
        
        ((float)(_ability.StartDelay + _ability.Duration)).WaitFor().Done(() =>
        {
            // The animator can be gone by the time the wait ends, and then the reset is skipped.
            if (VisualController.ModelAnimator == null)
            {
                return;
            }
            
            VisualController.ModelAnimator.TrySetBool(AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.Fire], false);
        });
    }

    [Client]
    private void DeactivateMonsterFireBreathAnimation(Damageable damageable)
    {
        if (VisualController.ModelAnimator == null)
        {
            return;
        }
        
        VisualController.ModelAnimator.TrySetBool(AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.Fire], false);
    }
    
    protected override void OnInternalDestroy()
    {
        base.OnInternalDestroy();

        if (_ability != null)
        {
            _ability.ActivatedClientEffects -= ActivateMonsterFireBreathAnimation;
        }

        if (Damageable != null)
        {
            Damageable.Died -= DeactivateMonsterFireBreathAnimation;
        }
    }
}
