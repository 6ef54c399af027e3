namespace Game.Types
{
    // The objective a side plays for in a round (GameObjectivesFactory, BaseGameObjectiveData).
    public enum GameObjectiveType
    {
        DestroyCity,
        DestroyDefensePoint,
        KillAllMonsters
    }
}
