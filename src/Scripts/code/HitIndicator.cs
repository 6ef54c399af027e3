/*
 * Plays a hit sound and flashes a damage image through one shared instance; each flash fades the
 * image's alpha from 1 to 0 over _fadeTime, then hides the image.
 */
using System.Collections;

using Assets.Scripts.Utils;

using UnityEngine;
using UnityEngine.UI;

public class HitIndicator : MonoSingleton<HitIndicator>
{
    #region Inspector field

    [SerializeField] private float _fadeTime;

	#endregion
	
    #region Private fields
	
    private AudioSource _audioSource;
    private Image _image;

    #endregion
    
    #region Public methods

    public void FlashDamageDone()
    {
        if (_audioSource)
        {
            _audioSource.Play();
        }

        if (_image)
        {
            _image.enabled = true;

            // Stopping the running fade lets a new hit restart it from full opacity.
            StopAllCoroutines();
            StartCoroutine(FadeImage());
        }
    }

    #endregion

    #region Private methods

    private IEnumerator FadeImage()
    {
        Color imageColor = Color.white;

        yield return FastTween.Tween(1.0f, 0.0f, _fadeTime, delegate(float f)
        {
            imageColor.a = f;
            _image.color = imageColor;
        });

        _image.enabled = false;
    }

    protected override void InternalInit()
    {
        // Both components are looked up on this same object; either may be absent, which
        // FlashDamageDone checks before use.
        _audioSource = GetComponent<AudioSource>();
        _image = GetComponent<Image>();
    }

    protected override void InternalOnDestroy()
    {

    }

    #endregion
}
