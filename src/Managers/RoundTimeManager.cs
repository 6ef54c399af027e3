/*
 * Server-driven round countdown. While the game state is Running, the server decrements a float
 * each frame and writes its ceiling into a SyncVar. Clients receive that value through the hook,
 * which raises RemainingTimeChangedOnClient. Awake leaves the component disabled, so StartTimer
 * must run on the server to load the configured round length and enable Update.
 */
using System;
using MideRel;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;
using Assets.Scripts.StateMachine;
using Assets.Scripts.Types;

namespace Assets.Scripts.Managers
{
	[NetworkSettings(channel = 2, sendInterval = 0.1f)]
	public class RoundTimeManager : NetworkBehaviour
	{
		[SyncVar(hook = "OnRemainingTimeSyncVarChanged")]
		private int _remainingTimeSyncVar;
		private float _remainingTimeServer;

		public float RoundStartTime { get; private set; }

		public static RoundTimeManager Instance { get; private set; }

		public int RemainingTimeSyncVar { get { return _remainingTimeSyncVar; } }

		public static event Action<int> RemainingTimeChangedOnClient;

		public static event Action TimeEndedOnServer;

		private void Awake()
		{
			if (Instance != null && Instance != this)
			{
				Destroy(this);
				return;
			}

			Instance = this;

			enabled = false;
		}

		private void Start()
		{
			SceneManager.activeSceneChanged += (a, b) =>
			{
				// Static events survive scene loads, so all subscribers are dropped on each scene
				// change.
				RemainingTimeChangedOnClient = null;
				TimeEndedOnServer = null;
			};
		}

		public override void OnStartClient()
		{
			base.OnStartClient();

			if (!isServer)
			{
				enabled = false;
			}

			RemainingTimeChangedOnClient.SafeInvoke(_remainingTimeSyncVar);
		}

		[Server]
		public void StartTimer()
		{
			RoundStartTime = Time.time;

			_remainingTimeServer = MonoSingleton<GlobalConfigManager>.instance.RoundTime;
			enabled = true;
		}

		[Server]
		public void StopTimer()
		{
			_remainingTimeServer = 0;
			enabled = false;
		}

		private void Update()
		{
			if (!isServer || CobraStateMachine.Instance.GameState != GameStateType.Running)
			{
				return;
			}

			_remainingTimeServer -= Time.deltaTime;

			if (_remainingTimeServer <= 0)
			{
				TimeEndedOnServer.SafeInvoke();
			}

			// Rounds up, so 12.3 becomes 13 and 0.4 becomes 1; the synced value reaches 0 only
			// once the time has fully run out.
			int roundedTime = Mathf.CeilToInt(_remainingTimeServer);
			_remainingTimeSyncVar = roundedTime;
		}

		[Client]
		private void OnRemainingTimeSyncVarChanged(int remainingTime)
		{
			// With a hook, the SyncVar field is not assigned automatically, so the hook stores the
			// value before notifying.
			_remainingTimeSyncVar = remainingTime;
			RemainingTimeChangedOnClient.SafeInvoke(_remainingTimeSyncVar);
		}
	}
}
