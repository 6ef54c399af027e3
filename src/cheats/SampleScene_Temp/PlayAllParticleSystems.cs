/*
 * Test helper that spawns every effect type through the EffectManager on the same object,
 * repeating the whole set instantiationMultiplier times.
 */
using UnityEngine;
using System;
using Assets.Scripts.Utils;

public class PlayAllParticleSystems : MonoBehaviour
{
    EffectManager effectManager;
    [SerializeField]
    int instantiationMultiplier = 5;

    public void InstantiateEffects()
    {
        effectManager = GetComponent<EffectManager>();
        Array effects = Enum.GetValues(typeof(EffectType));
        for (int i = 0; i < instantiationMultiplier; i ++ )
        {
            foreach (EffectType effect in effects)
            {
                Vector3 position = Vector3Util.Zero;
                // The integer overload of Range excludes its maximum, so x and z fall in -100 to
                // 99 while height stays at 1.
                position.x = UnityEngine.Random.Range(-100, 100);
                position.y = 1f;
                position.z = UnityEngine.Random.Range(-100, 100);
                effectManager.InstantiateAndPlayEffect(effect, position, 5f);
            }
        }
    }
}
