/*
 * Anything that exposes a single float value.
 */
namespace Assets.Scripts.Utils
{
  public interface IValue
  {
    float Value { get; }
  }
}
