/*
 * Makes this object follow a target's horizontal position, yaw and roll while holding height and
 * pitch at the values captured in Setup.
 */
using UnityEngine;

public class WeaponVisualStabilizer : MonoBehaviour
{
    private Transform _followTransform;

    private Vector3 _originalPosition;
    private Vector3 _originalRotation;

    private void Awake()
    {
        // Stays off until Setup gives a target, because LateUpdate reads it without a null check.
        enabled = false;
    }

    public void Setup(Transform target)
    {
        _followTransform = target;
        _originalPosition = _followTransform.position;

        _originalRotation = _followTransform.eulerAngles;
        enabled = true;
    }

    private void LateUpdate()
    {
        var position = _followTransform.position;
        position.y = _originalPosition.y;
        transform.position = position;  

        var rotation = _followTransform.eulerAngles;
        rotation.x = _originalRotation.x;
        transform.eulerAngles = rotation;
    }
}
