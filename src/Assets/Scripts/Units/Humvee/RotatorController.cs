using UnityEngine;

/// <summary>
/// Spins a set of transforms (a vehicle's wheels) while switched on (HumveeModel: driving or stopped).
/// </summary>
public class RotatorController : MonoBehaviour
{
    [Tooltip("The transforms to spin")]
    [SerializeField]
    private Transform[] _rotators = new Transform[0];

    [Tooltip("The local axis the transforms spin around")]
    [SerializeField]
    private Vector3 _rotationAxis = Vector3.right;

    [Tooltip("The spin speed, in degrees per second")]
    [SerializeField]
    private float _degreesPerSecond = 360f;

    private bool _isRotating;

    public void SetRotators(bool isRotating)
    {
        _isRotating = isRotating;
    }

    private void Update()
    {
        if (!_isRotating)
        {
            return;
        }

        var rotation = Quaternion.AngleAxis(_degreesPerSecond * Time.deltaTime, _rotationAxis);
        foreach (var rotator in _rotators)
        {
            if (rotator != null)
            {
                rotator.localRotation *= rotation;
            }
        }
    }
}
