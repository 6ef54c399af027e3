/*
 * Lifecycle base for objectives that run on server and client. Init stores the roles and side,
 * then runs the shared hook, the server hook and the client hook in that order. Dispose tears down
 * in the same order and then drops all event subscribers. The roles are independent, so a process
 * that is both client and server runs both paths. Subclasses raise completion and progress through
 * the protected Call methods, which do nothing when no one is subscribed.
 */
using System;
using System.Collections.ObjectModel;
using Assets.Scripts.Managers;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Types;
using Game.Data;
using Game.Objectives;
using Object = UnityEngine.Object;

namespace Assets.Scripts.Game.Objectives
{
	public abstract class BaseGameObjective<TGameObjectiveData> : IDisposable, IGameObjective
		where TGameObjectiveData : BaseGameObjectiveData
	{
		public event ObjectiveCompleteDelegate ObjectiveComplete;
		public event ObjectiveProgressDelegate ObjectiveProgressedServer;
		
		public TGameObjectiveData GameObjectiveData { get; protected set; }

		public ReadOnlyCollection<UnityEngine.Transform> Targets { get; protected set; }
		public UnityEngine.Transform ActiveTarget { get; protected set; }

		protected bool IsServer { get; private set; }
		protected bool IsClient { get; private set; }
		protected UnitMetaType ObjetiveSide { get; private set; }

		public abstract void SetupGameObjectiveData(BaseGameObjectiveData gameObjectiveData);

		public void Init(bool isClient, bool isServer, UnitMetaType objectiveSide)
		{
			IsServer = isServer;
			IsClient = isClient;
			ObjetiveSide = objectiveSide;

			SharedInternalInit();
			InitServer();
			InitClient();
		}

		private void InitClient()
		{
			if (!IsClient)
			{
				return;
			}

			// A static event holds a reference to this objective until DisposeClient removes the
			// handler, so Dispose must be called when the objective ends.
			PlayerControllerClient.LocalUnitSpawned += OnLocalUnitSpawnedOnClient;
			InternalInitClient();
		}

		private void InitServer()
		{
			if (!IsServer)
			{
				return;
			}

			InternalInitServer();
		}

		public void Dispose()
		{
			SharedInternalDispose();
			DisposeServer();
			DisposeClient();

			// With the subscribers dropped, any later Call method on this instance does nothing.
			ObjectiveComplete = null;
			ObjectiveProgressedServer = null;
		}

		private void DisposeClient()
		{
			if (!IsClient)
			{
				return;
			}

			PlayerControllerClient.LocalUnitSpawned -= OnLocalUnitSpawnedOnClient;
			InternalEndClient();
		}

		private void DisposeServer()
		{
			if (!IsServer)
			{
				return;
			}

			InternalEndServer();
		}

		/// <summary>
		/// stepCompleted runs from 1 to maxStep; DestroyCityGameObjective may raise several steps
		/// in one update.
		/// </summary>
		protected void CallObjectiveComplete(int stepCompleted, int maxStep)
		{
			if (ObjectiveComplete == null)
			{
				return;
			}
			
			ObjectiveComplete(stepCompleted, maxStep);
		}

		protected void CallObjectiveProgress(float progress)
		{
			if (ObjectiveProgressedServer == null)
			{
				return;
			}

			ObjectiveProgressedServer(progress);
		}

		protected virtual void OnLocalUnitSpawnedOnClient()
		{
		}

		protected virtual void SharedInternalInit()
		{
		}

		protected virtual void SharedInternalDispose()
		{
		}

		protected virtual void InternalInitClient()
		{
		}

		protected virtual void InternalInitServer()
		{
		}

		protected virtual void InternalEndClient()
		{
		}

		protected virtual void InternalEndServer()
		{
		}
	}
}
