namespace Game.Objectives
{
    /// <summary>
    /// A game objective completed a step (<paramref name="stepCompleted"/> of <paramref name="maxStep"/>).
    /// </summary>
    public delegate void ObjectiveCompleteDelegate(int stepCompleted, int maxStep);
}
