/*
 * Each LateUpdate, after other scripts have moved the target, eases the camera toward the target's
 * horizontal position while keeping the height captured in InternalInit; it does nothing until
 * SetTarget supplies a transform.
 */
using UnityEngine;

public class PlayerCamera : MonoSingleton<PlayerCamera>
{
    private Transform _target;
    private float _originalY;
    [SerializeField] private float _smoothing = 3;

    public void SetTarget(Transform target)
    {
        _target = target;
    }

    private void LateUpdate()
    {
        if (_target == null)
        {
            return;
        }

        Vector3 newPosition = _target.position;
        newPosition.y = _originalY;
        transform.position = Vector3.Lerp(transform.position, newPosition, Time.deltaTime * _smoothing);
    }

    protected override void InternalInit()
    {
        _originalY = transform.position.y;
    }

    protected override void InternalOnDestroy()
    {
    }
}
