using UnityEngine;

/// <summary>
/// A light stand-in for a rigidbody on vehicles: forces change its velocity by its mass, drag slows it down, and it
/// moves its transform every physics step (CustomRigidbodyDebugger pushes one to try it out).
/// </summary>
public class SimplifiedVehicleRigidbody : MonoBehaviour
{
    [SerializeField]
    [Tooltip("The mass forces are divided by")]
    private float _mass = 1f;

    [SerializeField]
    [Tooltip("The share of velocity lost per second")]
    [Range(0f, 10f)]
    private float _drag = 1f;

    private Vector3 _velocity;

    public void AddForce(Vector3 force)
    {
        _velocity += force / Mathf.Max(_mass, 0.0001f);
    }

    private void FixedUpdate()
    {
        if (_velocity == Vector3.zero)
        {
            return;
        }

        transform.position += _velocity * Time.fixedDeltaTime;
        _velocity *= Mathf.Clamp01(1f - _drag * Time.fixedDeltaTime);
        if (_velocity.sqrMagnitude < 0.0001f)
        {
            _velocity = Vector3.zero;
        }
    }
}
