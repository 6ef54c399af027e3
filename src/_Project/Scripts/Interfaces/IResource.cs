/*
 * A resource tagged with a type chosen by the type parameter.
 */
namespace Assets.Scripts.Interfaces
{
  public interface IResource<TType>
  {
    TType Type { get; }
  }
}
