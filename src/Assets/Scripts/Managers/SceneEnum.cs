// Build indices (see Scenes) under the names the store animations use.
public static class SceneEnum
{
    public const int MetaTopBar = Scenes.TopBar;
}
