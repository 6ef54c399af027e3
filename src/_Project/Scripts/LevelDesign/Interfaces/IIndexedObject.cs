/*
 * An object that Setup gives a ushort index, which Index then returns.
 */
namespace Assets.Scripts.LevelDesign.Interfaces
{
  public interface IIndexedObject
  {
    void Setup(ushort index);
    ushort Index { get; }
  }
}
