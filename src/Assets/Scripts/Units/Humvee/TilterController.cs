using UnityEngine;

/// <summary>
/// Leans a vehicle's body into a turn and steers its front wheels (HumveeModel). Tilt takes 0 for a full left turn,
/// 0.5 for straight ahead and 1 for a full right turn.
/// </summary>
public class TilterController : MonoBehaviour
{
    [Tooltip("The body leaning into the turn")]
    [SerializeField]
    private Transform _body = null;

    [Tooltip("The largest body lean, in degrees")]
    [SerializeField]
    private float _maxBodyTiltAngle = 5f;

    [Tooltip("The wheels steered by the turn")]
    [SerializeField]
    private Transform[] _frontWheels = new Transform[0];

    [Tooltip("The largest wheel steering angle, in degrees")]
    [SerializeField]
    private float _maxWheelTurnAngle = 25f;

    private Quaternion _bodyRestRotation = Quaternion.identity;
    private Quaternion[] _wheelRestRotations = new Quaternion[0];

    private void Awake()
    {
        if (_body != null)
        {
            _bodyRestRotation = _body.localRotation;
        }

        _wheelRestRotations = new Quaternion[_frontWheels.Length];
        for (int i = 0; i < _frontWheels.Length; i++)
        {
            _wheelRestRotations[i] = _frontWheels[i] != null ? _frontWheels[i].localRotation : Quaternion.identity;
        }
    }

    public void Tilt(float percentage)
    {
        var turn = Mathf.Lerp(-1f, 1f, Mathf.Clamp01(percentage));

        if (_body != null)
        {
            _body.localRotation = _bodyRestRotation * Quaternion.Euler(0f, 0f, -turn * _maxBodyTiltAngle);
        }

        for (int i = 0; i < _frontWheels.Length && i < _wheelRestRotations.Length; i++)
        {
            if (_frontWheels[i] != null)
            {
                _frontWheels[i].localRotation = Quaternion.Euler(0f, turn * _maxWheelTurnAngle, 0f) * _wheelRestRotations[i];
            }
        }
    }
}
