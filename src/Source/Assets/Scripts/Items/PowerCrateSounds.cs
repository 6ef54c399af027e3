/*
 * Plays one of three inspector-assigned clips at the object's current position through the
 * SoundManager singleton. Each public method plays one clip with fixed arguments 1 and 1 and keeps
 * no state.
 */
using UnityEngine;
/// <summary>
/// This script plays the power crate sounds: landing, opening and lowering.
/// </summary>
public class PowerCrateSounds : MonoBehaviour
{
    [SerializeField]
    AudioClip _landingSoundAudioClip;
    [SerializeField]
    AudioClip _openeingSoundAudioClip;
    [SerializeField]
    AudioClip _loweringSoundAudioClip;
     
	public void PlayLandingSound()
    {
        MonoSingleton<SoundManager>.instance.PlayClipAtPoint(_landingSoundAudioClip, transform.position, 1f, 1f);
    }

    public void PlayOpeneingSound()
    {
        MonoSingleton<SoundManager>.instance.PlayClipAtPoint(_openeingSoundAudioClip, transform.position, 1f, 1f);
    }

    public void PlayLoweringSound()
    {
        MonoSingleton<SoundManager>.instance.PlayClipAtPoint(_loweringSoundAudioClip, transform.position, 1f, 1f);
    }
}
