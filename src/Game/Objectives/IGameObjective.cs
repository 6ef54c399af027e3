namespace Game.Objectives
{
    using System;
    using Assets.Scripts.Types;
    using Data;

    /// <summary>
    /// A side's objective in a round (see BaseGameObjective and GameObjectiveManager).
    /// </summary>
    public interface IGameObjective : IDisposable
    {
        /// <summary>
        /// Raised when a step of the objective is completed.
        /// </summary>
        event ObjectiveCompleteDelegate ObjectiveComplete;

        /// <summary>
        /// Raised on the server when the objective progresses.
        /// </summary>
        event ObjectiveProgressDelegate ObjectiveProgressedServer;

        /// <summary>
        /// The target the side is currently after (the camera and intermission look at it).
        /// </summary>
        UnityEngine.Transform ActiveTarget { get; }

        void SetupGameObjectiveData(BaseGameObjectiveData gameObjectiveData);

        void Init(bool isClient, bool isServer, UnitMetaType objectiveSide);
    }
}
