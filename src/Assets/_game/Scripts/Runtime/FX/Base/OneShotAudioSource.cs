/*
 * Plays one audio clip at a world position from a pooled object, then returns the object to its
 * pool once the clip has finished. Awake caches the required AudioSource. PlayOneShot moves the
 * object and sets volume and pitch, and a coroutine then plays the clip and waits. ResetObject
 * stops both the sound and the coroutine when the object is recycled.
 */
using UnityEngine;
using System.Collections;
using Assets.Scripts.Utils.ObjectPool;
using Assets.Scripts.Utils;

namespace Assets.Scripts.FX
{
    [RequireComponent(typeof(AudioSource))]
    public class OneShotAudioSource : PoolableMonoBehaviour<OneShotAudioSource>
    {
        public AudioSource AudioSource { get; private set; }

        private void Awake()
        {
            AudioSource = GetComponent<AudioSource>();
        }

        public void PlayOneShot(AudioClip clip, Vector3 position, float volume, float pitch)
        {
            // A null clip plays nothing, and the object is not recycled by this call.
            if (clip == null) { return; }

            transform.position = position;
            AudioSource.volume = volume;
            AudioSource.pitch = pitch;

            StartCoroutine(PlayOneShotInternal(clip));
        }

        private IEnumerator PlayOneShotInternal(AudioClip clip)
        {
            AudioSource.clip = clip;
            AudioSource.Play();

            // WaitForSeconds counts scaled game time for exactly clip.length, whatever pitch was
            // set.
            yield return new WaitForSeconds(clip.length);
            Recycle();
        }

        protected override void ResetObject()
        {
            AudioSource.Stop();
            StopAllCoroutines();
        }
    }
}
