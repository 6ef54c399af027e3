/*
 * Gives Damage score equal to inflicted damage times a fixed modifier; for example, 120 damage
 * with a modifier of 0.5 scores 60.
 */
using Assets.Scripts.Abilities;
using Assets.Scripts.Types;
using UnityEngine;
using UnityEngine.Networking;

public class DamageInflictedScoreHandler : BaseScoreHandler
{
    public override void OnStartServer()
    {
        base.OnStartServer();
        Unit.EventHandler.DamageInflicted += OnDamageInflicted;
    }

    private void OnDamageInflicted(BaseAbility ability, float inflictedDamage, Damageable target, BaseUnit damager)
    {
        // The target id stays 0 when the target is missing or has no NetworkIdentity, the same
        // default used elsewhere for no target.
        uint targetNetId = 0;
        if (target != null)
        {
            var networkIdentity = target.GetComponent<NetworkIdentity>();
            if (networkIdentity != null)
            {
                targetNetId = networkIdentity.netId.Value;
            }
        }
            
        IncreaseScore(ScoreGainType.Damage, inflictedDamage * ScoreManager.ArmyDamageScoreModifier, ability, targetNetId);
    }
}
