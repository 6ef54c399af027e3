// Build indices (see Scenes) under the names the tutorial callers use.
public static class SceneLayer
{
    public const int Shop = Scenes.TutorialElements;
    public const int MenuPopup = Scenes.TutorialCompletionPopup;
}
