/*
 * Key names for a game object's id, its components and its children.
 */
namespace Assets.Scripts.Serialization
{
  public static class SerializationConsts
  {
    public const string GameobjectIdKey = "gameObjectId";
    public const string ComponentsKey = "components";
    public const string ChildrenKey = "children";
  }
}
