namespace Game.Utils
{
    using System;
    using Assets.Scripts.Game.Objectives;
    using Types;
    using Objectives;

    /// <summary>
    /// Will instantiate a game objective depending on the game objective type
    /// </summary>
    public static class GameObjectivesFactory
    {
        /// <summary>
        /// Will instantiate a game objective depending on the game objective type. If the game objective type is not known, an exception will be thrown.
        /// </summary>
        /// <param name="gameObjectiveType">The game objective type to instantiate a game objective for</param>
        public static IGameObjective GetGameObjective(GameObjectiveType gameObjectiveType)
        {
            // Returns a new instance on every call. A new GameObjectiveType needs a case here or
            // it throws ArgumentOutOfRangeException.
            switch (gameObjectiveType)
            {
                case GameObjectiveType.DestroyCity:
                    return new DestroyCityGameObjective();
                case GameObjectiveType.DestroyDefensePoint:
                    return new DestroyDefensePointGameObjective();
                case GameObjectiveType.KillAllMonsters:
                    return new KillAllMonstersGameObjective();
                default:
                    throw new ArgumentOutOfRangeException("gameObjectiveType", gameObjectiveType, null);
            }
        }
    }
}
