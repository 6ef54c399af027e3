/*
 * Turns damage and death events from the required Damageable into client-side feedback: a hit
 * particle burst on each hit and a camera shake on death. Handlers are added in Awake and removed
 * in OnDestroy.
 */
using Assets.Scripts.Data;
using UnityEngine;

[RequireComponent(typeof(Damageable))]
public class Barricade : MonoBehaviour
{
    [SerializeField][Tooltip("The particle system used for hit effect")]
    private ParticleSystem _hitParticleSystem;

    private Damageable _damageable;

    private void Awake()
    {
        _damageable = GetComponent<Damageable>();
        if(_damageable == null) return;

        _damageable.Died += OnDied;
        _damageable.Damaged += OnDamaged;
    }

    private void OnDestroy()
    {
        if(_damageable == null) return;

        _damageable.Died -= OnDied;
        _damageable.Damaged -= OnDamaged;
    }

    private void OnDamaged(Damageable damageable1)
    {
        // Skips the effect when this process isn't a client.
        if(!WelrenexNetworkManager.IsClient) return;

        if(_hitParticleSystem != null)
        {
            _hitParticleSystem.Play();
        }
    }

    private void OnDied(Damageable damageable)
    {
        if(!WelrenexNetworkManager.IsClient) return;

        CameraShakeData.TryShake(gameObject, null);
    }
}
