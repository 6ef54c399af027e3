/*
 * Three fire inputs, Fire1 to Fire3, valued 0 to 2.
 */
namespace Assets.Scripts.Types
{
  public enum FireType
  {
    Fire1,
    Fire2,
    Fire3
  }
}
