/*
 * Plays a step sound with varied pitch on clients and raises EnterBurrow, which Crawler and
 * BugMinion use to hide their model.
 */
using System;
using UnityEngine;

public class CrawlerAnimationListener : MonoBehaviour
{ 
    [SerializeField] private AudioClip _stepSound;

    public event Action EnterBurrow;

    public void Step()
    {
        if (!WelrenexNetworkManager.IsClient)
        {
            return;
        }

        // The pitch lands between 0.8 and 1.2.
        var pitch = 1 + UnityEngine.Random.Range(-0.2f, 0.2f);
        MonoSingleton<SoundManager>.instance.PlayClipAtPoint(_stepSound, transform.position, MonoSingleton<SoundManager>.instance.FireSoundMultiplier, pitch);
    }
    
    public void OnEnterBurrow()
    {
        EnterBurrow.SafeInvoke(true);
    }
}
