// Build indices of the lobby-side (meta) scenes, under the name TutorialFlowManager uses (see Scenes).
public static class MetaScenes
{
    public const int Tutorial = Scenes.TutorialElements;
}
