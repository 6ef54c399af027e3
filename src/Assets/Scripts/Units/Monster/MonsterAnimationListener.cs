/*
 * Plays a monster's step and idle clips at its position with a random pitch between 0.8 and 1.2,
 * scaled by the sound manager's FireSoundMultiplier.
 */
using UnityEngine;

public class MonsterAnimationListener : MonoBehaviour
{
    [SerializeField] private AudioClip _stepSound;
    [SerializeField] private AudioClip _idleSound;
    [SerializeField] private AudioClip _deathSound;

    public void Step()
    {
        // Nothing plays off the client or when no SoundManager instance exists.
        if (!WelrenexNetworkManager.IsClient || MonoSingleton<SoundManager>.instance == null ||
            transform == null)
        {
            return;
        }

        var pitch = 1 + UnityEngine.Random.Range(-0.2f, 0.2f);
        MonoSingleton<SoundManager>.instance.PlayClipAtPoint(_stepSound, transform.position, MonoSingleton<SoundManager>.instance.FireSoundMultiplier, pitch);
    }

    public void PlayIdleSound()
    {
        // Same guards as Step.
        if (!WelrenexNetworkManager.IsClient || MonoSingleton<SoundManager>.instance == null ||
            transform == null)
        {
            return;
        }

        var pitch = 1 + UnityEngine.Random.Range(-0.2f, 0.2f);
        MonoSingleton<SoundManager>.instance.PlayClipAtPoint(_idleSound, transform.position, MonoSingleton<SoundManager>.instance.FireSoundMultiplier, pitch);
    }
}
