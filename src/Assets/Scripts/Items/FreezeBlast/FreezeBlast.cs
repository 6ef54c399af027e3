/*
 * Applies a one-shot area freeze: in Awake a server instance finds colliders on the layer mask
 * within the radius and freezes each one that carries a BaseUnit, then the object destroys itself
 * on every instance, so nothing remains after the frame it was created in.
 */
using Assets.Scripts.Utils;
using CobraNewtonsoft.Json;
using UnityEngine;

[JsonObject(MemberSerialization.OptIn)]
public class FreezeBlast : MonoBehaviour
{
    [JsonProperty, SerializeField, Range(1, 20), Tooltip("Radius of freeze sphere")]
    private float _radius = 5f;

    [JsonProperty, SerializeField, Range(0.0f, 1.0f), Tooltip("The amount of freeze effect to targets within radius")]
    private float _freezeAmount = 0.2f;

    [JsonProperty, SerializeField, Range(0.1f, 1.0f), Tooltip("The maximum combined freeze value this ability can reach to")]
    private float _maxFreeze = 1f;

    [JsonProperty, SerializeField, Range(0.1f, 5.0f), Tooltip("How long does the freeze effect")]
    private float _freezeDuration = 0.4f;

    [JsonProperty, SerializeField]
    private LayerMask _freezeLayerMask = 1 << 8;

    private void Awake()
    {
        if (WelrenexNetworkManager.IsServer)
        {
            var collisions = PhysicsCastingUtil.SphereCast(transform.position, _radius, (int) _freezeLayerMask);
            ApplyFreeze(collisions);
        }
        
        Destroy(gameObject);
    }

    private void ApplyFreeze(Collider[] collisions)
    {
        // The cast may return nothing; a null or empty result freezes no one.
        if (collisions == null || collisions.Length == 0)
        {
            return;
        }

        foreach (var hit in collisions)
        {
            var baseUnit = hit.GetComponent<BaseUnit>();

            if (baseUnit == null)
            {
                continue;
            }
            
            // No source unit or ability is passed, only the amount, duration and combined cap.
            AbilityUtil.ApplyAbilityFreezeEffectOnEnemy(null, baseUnit, null, _freezeAmount, _freezeDuration, _maxFreeze);
        }
    }
}
