namespace Game.Objectives
{
    /// <summary>
    /// A game objective progressed on the server.
    /// </summary>
    public delegate void ObjectiveProgressDelegate(float progress);
}
