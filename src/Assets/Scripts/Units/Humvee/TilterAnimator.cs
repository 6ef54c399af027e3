using System.Collections;
using UnityEngine;

/// <summary>
/// Plays a short lean of a transform and back (HumveeModel: the body dipping forward when the vehicle stops).
/// </summary>
public class TilterAnimator : MonoBehaviour
{
    [Tooltip("The transform to lean")]
    [SerializeField]
    private Transform _target = null;

    [Tooltip("The local axis to lean around")]
    [SerializeField]
    private Vector3 _tiltAxis = Vector3.right;

    [Tooltip("The largest lean, in degrees")]
    [SerializeField]
    private float _maxTiltAngle = 5f;

    private Quaternion _restRotation = Quaternion.identity;
    private Coroutine _playCoroutine;

    private void Awake()
    {
        if (_target == null)
        {
            _target = transform;
        }

        _restRotation = _target.localRotation;
    }

    public void Play(float duration)
    {
        if (_playCoroutine != null)
        {
            StopCoroutine(_playCoroutine);
        }

        _playCoroutine = StartCoroutine(Animate(duration));
    }

    private IEnumerator Animate(float duration)
    {
        for (float time = 0f; time < duration; time += Time.deltaTime)
        {
            var angle = _maxTiltAngle * Mathf.Sin(Mathf.PI * time / duration);
            _target.localRotation = _restRotation * Quaternion.AngleAxis(angle, _tiltAxis);
            yield return null;
        }

        _target.localRotation = _restRotation;
        _playCoroutine = null;
    }
}
