/*
 * Keeps the local player's and the squad mate's ProfileUI in step with game events. Awake applies
 * the iPhone X layout and subscribes only to the local player controller being assigned. That
 * handler then subscribes to game state changes, squad friend status, in-game scores and local
 * unit spawns, and registers a network handler for squad member unit messages. Local spawns and
 * those messages set portraits and dead states. Friend status shows or hides the squad mate panel
 * and shifts the buttons, scores update both ranks, and a round restart hides both portraits.
 * OnDestroy removes the subscriptions, checking the singletons still exist.
 */
using System;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Networking.Meta.Objects.Store;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Utils;
using MideRel.Extensions;
using RSG;
using Assets.Scripts.Messages;
using Assets.Scripts.StateMachine;
using Assets.Scripts.Types;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class ProfileUIManager : MonoBehaviour
{
   [SerializeField]
   private ProfileUI _localPlayerProfile;

   [SerializeField]
   private ProfileUI _squadMateProfile;

   [Tooltip("The container holding the lobby/pick unit buttons")]
   [SerializeField]
   private RectTransform _buttons;

   [Tooltip("How much to move the buttons on the X axis when we are in a squad")]
   [Range(0, 500)]
   [SerializeField]
   private float _buttonSquadBuffer = 100f;

   [Tooltip("The transform used to scale the entire profile component")]
   [SerializeField]
   private RectTransform _scalingTransform;

   [Tooltip("The transform of the back button")]
   [SerializeField]
   private RectTransform _backButtonTransform;
   
   const float ProfilePicIPhoneXScaleFactor = 0.8f;
   /// <summary>
   /// Added to the back button's starting world x position on iPhone X.
   /// </summary>
   const float IPhoneXBackButtonXPositionOffset = 120f;

   /// <summary>
   /// Nullable so the starting x is recorded only on the first call. Repeated HandleIPhoneX calls
   /// then stay at start + 120 instead of adding up.
   /// </summary>
   private float? _backButtonStartPosition;
   
   private void Awake()
   {
      HandleIPhoneX();
	   // The remaining subscriptions wait until the local controller exists, because
	   // OnLocalPlayerControllerAssigned uses PlayerControllerClient.Me and the manager
	   // singletons.
	   PlayerControllerClient.LocalPlayerControllerAssigned += OnLocalPlayerControllerAssigned;
   }

   private void HandleIPhoneX()
   {
      if (!DeviceUtil.IsPhoneX)
      {
         return;
      }

      if (!_backButtonStartPosition.HasValue)
      {
         _backButtonStartPosition = _backButtonTransform.position.x;
      }
      
      _scalingTransform.localScale = Vector3Util.One*ProfilePicIPhoneXScaleFactor;
      _backButtonTransform.SetPositionX(_backButtonStartPosition.Value + IPhoneXBackButtonXPositionOffset);
   }

   private void OnDestroy()
   {
	   PlayerControllerClient.LocalPlayerControllerAssigned -= OnLocalPlayerControllerAssigned;
      PlayerControllerClient.LocalUnitSpawned                  -= OnLocalUnitSpawned;
      CobraStateMachine.GameStateChanged              -= OnGameStateChanged;

	   // The singletons may already be destroyed during teardown, so each is checked before
	   // unsubscribing.
	   if (SessionFriendsManager.Instance)
	   {
		   SessionFriendsManager.Instance.FriendStatusChangedClient -= OnFriendStatusChangedClient;
	   }

	   if (ScoreManager.Instance != null)
	   {
		   ScoreManager.Instance.ReceivedInGameScore -= OnReceivedInGameScore;
	   }
   }

	private void OnLocalPlayerControllerAssigned()
	{
      CobraStateMachine.GameStateChanged += OnGameStateChanged;
		SessionFriendsManager.Instance.FriendStatusChangedClient += OnFriendStatusChangedClient;
		ScoreManager.Instance.ReceivedInGameScore                += OnReceivedInGameScore;

		PlayerControllerClient.LocalUnitSpawned += OnLocalUnitSpawned;
		// Squad mate unit updates arrive as network messages on the local connection rather than
		// through a local event.
		PlayerControllerClient.Me.connectionToServer.RegisterHandler((short) GameNetworkMessageType.SquadMemberUnitEvent, OnReceivedSquadMemberUnitEvent); 

	}
	
   private void OnGameStateChanged(GameStateType gameStateType)
   {
      if (gameStateType != GameStateType.RestartRound)
      { return; }
      // Both portraits stay hidden until the next SetUnit enables them.
      _localPlayerProfile.HideUnit();
      _squadMateProfile.HideUnit();
   }

   private void OnLocalUnitSpawned()
   {
      BaseUnit localUnit = PlayerControllerClient.Me.Unit;

      // Mounted unit types leave the portrait unchanged and get no death hookup.
      if (localUnit.Type.IsMountedUnitType())
      { return; }

      _localPlayerProfile.SetUnit(localUnit.Type);
      
      // A new handler is added on every spawn. When it fires, the local profile switches to its
      // dead state.
      localUnit.Damageable.Died += (a) =>
                                   {
                                      _localPlayerProfile.SetDead();
                                   };
   }

	private void OnFriendStatusChangedClient(string friendName, InSessionFriendType friendType, InSessionFriendStatusType status)
	{
		if (friendType != InSessionFriendType.SquadMate)
		{
			return;
		}

		// Any status other than Joined hides the squad mate panel. Exactly one of the two profiles
		// shows its edge.
		bool friendIsSpawned = status == InSessionFriendStatusType.Joined;

		_squadMateProfile.gameObject.SetActive(friendIsSpawned);
		_squadMateProfile.SetEdgeVisibility(friendIsSpawned);
		_localPlayerProfile.SetEdgeVisibility(!friendIsSpawned);

		Vector2 currentPosition = _buttons.anchoredPosition;
		// With a buffer of 100, the buttons sit at x = 100 while a squad mate has joined and at 0
		// otherwise.
		currentPosition.x      = friendIsSpawned ? _buttonSquadBuffer : 0;
		_buttons.anchoredPosition = currentPosition;
	}

	private void OnReceivedSquadMemberUnitEvent(NetworkMessage netMsg)
	{
		SquadMemberUnitMessage squadMemberUnitMessage = netMsg.ReadMessage<SquadMemberUnitMessage>();

		// SetUnit also restores the white background and the living frame after an earlier
		// SetDead.
		if (squadMemberUnitMessage.IsAlive)
		{
			_squadMateProfile.SetUnit(squadMemberUnitMessage.UnitType);
		}
		else
		{
			_squadMateProfile.SetDead();
		}
	}

	private void OnReceivedInGameScore(byte[] relativeRank, byte totalPlayers, int score)
	{
		// Index 0 is the local player and index 1, when present, the squad mate. For example,
		// [3,5] with 10 players shows 3/10 locally and 5/10 for the mate.
		_localPlayerProfile.SetRank(relativeRank[0], totalPlayers);

		if (relativeRank.Length > 1)
		{
			_squadMateProfile.SetRank(relativeRank[1], totalPlayers);
		}

	}
}
