// Build indices (see Scenes) under the names the chest unlock screen uses.
public static class SceneId
{
    public const int Meta = Scenes.UnlockChest;
}
