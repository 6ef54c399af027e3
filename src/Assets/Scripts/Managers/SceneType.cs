// Build indices (see Scenes) under the names the armory, store and tutorial callers use.
public static class SceneType
{
    public const int GameTutorial = Scenes.TutorialElements;
    public const int ArmoryUI = Scenes.ArmorySprites;
    public const int StoreManagement = Scenes.StoreAnimations;
}
