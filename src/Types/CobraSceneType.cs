namespace Types
{
    // Scenes that Scenes.LoadScene moves between; the values are build indices (as Scenes' constants:
    // callers compare them with Scene.buildIndex).
    public enum CobraSceneType
    {
        Preloader = 0,
        Landing = 1,
        Game = 2
    }
}
