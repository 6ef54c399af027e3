// Build indices (see Scenes) under the names PopupManager uses: the popups live in the shared elements scene,
// which stays loaded between the lobby and the game.
public static class SceneDependency
{
    public const int MetaUi = Scenes.SharedElements;
}
