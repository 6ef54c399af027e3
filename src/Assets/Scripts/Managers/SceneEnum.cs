// Build indices (see Scenes) under the names the store animations use: the scene StoreAnimationsManager.Play loads
// before it plays is the one that holds the store animations' manager.
public static class SceneEnum
{
    public const int MetaTopBar = Scenes.StoreAnimations;
}
