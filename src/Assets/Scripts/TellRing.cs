/*
 * Plays a one-shot ring effect at a world point: Animate places and hides the ring, and a
 * coroutine then waits out the delay, shows the ring, shrinks it while changing its tint alpha,
 * and destroys the object.
 */
using System.Collections;
using Assets.Scripts.Utils;
using UnityEngine;

// ReSharper disable once CheckNamespace
public class TellRing : MonoBehaviour
{
    private MeshRenderer _meshRenderer;

    private void Awake()
    {
        _meshRenderer = GetComponent<MeshRenderer>();
    }

    public void Animate(Vector3 target, float duration, float delay = 0f)
    {
        // Lifted 0.1 units above the target, with scale reset to 5 so the tween always starts from
        // full size.
        transform.position = target + Vector3.up * 0.1f;
        transform.localScale = Vector3.one * 5f;
        _meshRenderer.enabled = false;
        StartCoroutine(DecreaseRingSize(duration, delay));
    }

    private IEnumerator DecreaseRingSize(float time, float delay)
    {
        yield return new WaitForSeconds(delay);
        _meshRenderer.enabled = true;
        var initialScale = transform.localScale;
        var mat = _meshRenderer.material;
        var color = mat.GetColor("_TintColor");
        yield return FastTween.Tween(1f, 0f, time, f =>
        {
            transform.localScale = initialScale * f;
            // Alpha is 1 - f, so at f = 0.5 the ring is at scale 2.5 and half opaque.
            color.a = 1f - f;
            mat.SetColor("_TintColor", color);
        });
       
        Destroy(gameObject);
        
    }
}
