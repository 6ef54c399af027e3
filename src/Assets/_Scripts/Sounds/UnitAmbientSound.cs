/*
 * Scales this object's AudioSource volume once by the SoundManager ambient multiplier, for example
 * 0.8 times 0.5 gives 0.4, then removes itself.
 */
using UnityEngine;

public class UnitAmbientSound : MonoBehaviour
{
    private void Start()
    {
        if(SoundManager.instance == null)
        {
            return;
        }

        var audioSource = GetComponent<AudioSource>();
        if (audioSource == null)
        {
            Destroy(this);
            return;
        }

        audioSource.volume *= SoundManager.instance.UnitAmbientSoundMultiplier;

        Destroy(this);
    }
}
