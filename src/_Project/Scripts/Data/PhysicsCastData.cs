using Assets.Scripts.Types;
using CobraNewtonsoft.Json;
using UnityEngine;

namespace Assets.Scripts.Data
{
  // The shape an ability, weapon or bomb hits with (PhysicsCastingUtil.Cast): a box, cone, sphere or capsule pushed
  // CastDistanceFromOrigin ahead of the caster. ActualRange is how far the shape reaches from its own origin.
  [JsonObject(MemberSerialization.OptIn)]
  public class PhysicsCastData : MonoBehaviour
  {
    [SerializeField, JsonProperty]
    private PhysicsCastType _type = PhysicsCastType.Sphere;

    [SerializeField, JsonProperty, Tooltip("How far ahead of the caster the shape starts")]
    private float _castDistanceFromOrigin;

    [SerializeField, JsonProperty, Tooltip("Box width (x) and length along the forward axis (y)")]
    private Vector2 _boxSize = Vector2.one;

    [SerializeField, JsonProperty]
    private float _coneRange = 1f;

    [SerializeField, JsonProperty, Tooltip("Half the cone's opening, in degrees")]
    private float _coneAngle = 45f;

    [SerializeField, JsonProperty]
    private float _sphereRadius = 1f;

    [SerializeField, JsonProperty]
    private float _capsuleHeight = 2f;

    [SerializeField, JsonProperty]
    private float _capsuleRadius = 0.5f;

    public PhysicsCastType Type
    {
      get { return _type; }
    }

    public float CastDistanceFromOrigin
    {
      get { return _castDistanceFromOrigin; }
    }

    public Vector2 BoxSize
    {
      get { return _boxSize; }
    }

    public float ConeRange
    {
      get { return _coneRange; }
    }

    public float ConeAngle
    {
      get { return _coneAngle; }
    }

    public float SphereRadius
    {
      get { return _sphereRadius; }
    }

    public float CapsuleHeight
    {
      get { return _capsuleHeight; }
    }

    public float CapsuleRadius
    {
      get { return _capsuleRadius; }
    }

    public float ActualRange
    {
      get
      {
        switch (_type)
        {
          case PhysicsCastType.Box:
            return _boxSize.y;
          case PhysicsCastType.Cone:
            return _coneRange;
          case PhysicsCastType.Capsule:
            return _capsuleRadius;
          default:
            return _sphereRadius;
        }
      }
    }
  }
}
