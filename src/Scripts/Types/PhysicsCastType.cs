/*
 * Shapes a physics cast can use: box, cone, sphere, or capsule.
 */
namespace Assets.Scripts.Types
{
  public enum PhysicsCastType
  {
    Box,
    Cone,
    Sphere,
    Capsule
  }
}
