/*
 * Tracks which friends and squad mates share a game session and tells each player's client about
 * them. On the server, a login event routes each non-bot player by social state. Friend joins
 * exchange Joined notices with the named friend and any listed session friends. A squad login
 * either opens a pending squad that waits for one missing mate or completes a pending squad that
 * was waiting for that player. A pending squad stays in _squads with a 60-second coroutine that
 * closes it and reports TimedOut unless the mate arrives first. After a squad completes, each
 * member's unit spawns and deaths are relayed to the other members, while on the client message 58
 * updates a map of online friends keyed by game server id and raises FriendStatusChangedClient.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Messages;
using Assets.Scripts.Networking;
using Assets.Scripts.Networking.Meta.Responses;
using Assets.Scripts.Networking.Meta.Types;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Managers
{
	public class SessionFriendsManager : NetworkBehaviour
	{
		public delegate void FriendStatusChangedDelegate(string friendName, InSessionFriendType friendType, InSessionFriendStatusType status);

		/// <summary>
		/// Seconds a pending squad waits for its missing mate before WaitForSquadTimeout sends
		/// TimedOut, closes the squad and raises SquadFailed.
		/// </summary>
		private const int PendingSquadTimeoutSeconds = 60;
		/// <summary>
		/// Client-side map filled and emptied only by OnFriendStatusChanged, keyed by the friend's
		/// GameServerId; a second Joined for an id already present keeps the first type and only
		/// logs a warning.
		/// </summary>
		private readonly Dictionary<int, InSessionFriendType> _onlineFriends = new Dictionary<int, InSessionFriendType>();
		/// <summary>
		/// Server-side squads, pending or complete; a squad stays here until CloseSquad removes it,
		/// either on timeout or when fewer than two members remain after a disconnect.
		/// </summary>
		private readonly List<Squad> _squads = new List<Squad>();

		/// <summary>
		/// HandlePendingSquad creates a squad with one member and a MissingSquadMateId;
		/// FinalizePendingSquad adds that mate and clears the id. A non-empty MissingSquadMateId
		/// marks the squad as pending, and TimeoutCoroutine is null once CloseSquad has run.
		/// </summary>
		public class Squad
		{
			public readonly List<PlayerControllerServer> Members = new List<PlayerControllerServer>();
			public Coroutine TimeoutCoroutine;
			public string MissingSquadMateId;
		}

		public event FriendStatusChangedDelegate FriendStatusChangedClient;

		public event Action<Squad> SquadSuccess;

		public event Action<Squad, InSessionFriendStatusType> SquadFailed;

		/// <summary>
		/// Raised by HandleFriendJoined with the player who logged in first and the named friend
		/// already on the server second.
		/// </summary>
		public event Action<PlayerControllerServer, PlayerControllerServer> JoinSuccess;

		public static SessionFriendsManager Instance { get; private set; }

		/// <summary>
		/// The static PlayerLoggedIn event would otherwise keep calling into a destroyed component.
		/// Instance is cleared only when it points here, so a destroyed duplicate cannot unset the
		/// live manager.
		/// </summary>
		private void OnDestroy()
		{
			PlayerControllerServer.PlayerLoggedIn -= OnPlayerLoggedIn;
			if (Instance == this)
			{
				Instance = null;
			}
			FriendStatusChangedClient = null;
		}

		private void Awake()
		{
			// A duplicate destroys only this component, not its GameObject, and the first manager
			// stays as Instance.
			if (Instance != null && Instance != this)
			{
				Destroy(this);
				return;
			}
			Instance = this;
		}

		/// <summary>
		/// Returns the friend type recorded for a game server id, or null when the id is unknown or
		/// no client is active.
		/// </summary>
		[Client]
		public InSessionFriendType? GetFriendStatusByGameServerId(int playerGameServerId)
		{
			if (!NetworkClient.active)
			{
				Debug.LogWarning((object)"[Client] function 'System.Nullable`1<Assets.Scripts.Types.InSessionFriendType> Assets.Scripts.Managers.SessionFriendsManager::GetFriendStatusByGameServerId(System.Int32)' called on server");
				return null;
			}
			InSessionFriendType value;
			if (_onlineFriends.TryGetValue(playerGameServerId, out value))
			{
				return value;
			}
			return null;
		}

		public override void OnStartClient()
		{
			base.OnStartClient();
			// Registration happens only when ClientState is 0. The handler needs
			// PlayerControllerClient.Me's server connection, so it is deferred until
			// WhenLocalControllerAssigned completes.
			if (GameManager.ClientState != 0)
			{
				return;
			}
			PlayerControllerClient.WhenLocalControllerAssigned(30f).Done((Action)delegate
			{
				PlayerControllerClient.Me.connectionToServer.RegisterHandler(58, OnFriendStatusChanged);
			});
		}

		[Client]
		private void OnFriendStatusChanged(NetworkMessage netMsg)
		{
			if (!NetworkClient.active)
			{
				Debug.LogWarning((object)"[Client] function 'System.Void Assets.Scripts.Managers.SessionFriendsManager::OnFriendStatusChanged(UnityEngine.Networking.NetworkMessage)' called on server");
				return;
			}
			FriendStatusChangedMessage friendStatusChangedMessage = netMsg.ReadMessage<FriendStatusChangedMessage>();
			if (friendStatusChangedMessage == null)
			{
				return;
			}
			// Only Joined and Left change the map; any other status, such as TimedOut, is still
			// passed on to subscribers. Removing an id that is not present does nothing.
			switch (friendStatusChangedMessage.Status)
			{
			case InSessionFriendStatusType.Joined:
				if (_onlineFriends.ContainsKey(friendStatusChangedMessage.FriendId))
				{
					Debug.LogWarningFormat("We already have {0} ({1}) marked as a friend", friendStatusChangedMessage.FriendName, friendStatusChangedMessage.FriendId);
				}
				else
				{
					_onlineFriends.Add(friendStatusChangedMessage.FriendId, friendStatusChangedMessage.Type);
				}
				break;
			case InSessionFriendStatusType.Left:
				_onlineFriends.Remove(friendStatusChangedMessage.FriendId);
				break;
			}
			if (FriendStatusChangedClient != null)
			{
				FriendStatusChangedClient(friendStatusChangedMessage.FriendName, friendStatusChangedMessage.Type, friendStatusChangedMessage.Status);
			}
		}

		public override void OnStartServer()
		{
			base.OnStartServer();
			// Login handling exists only on the server; OnDestroy removes this subscription.
			PlayerControllerServer.PlayerLoggedIn += OnPlayerLoggedIn;
		}

		[Server]
		private void OnPlayerLoggedIn(PlayerControllerServer playerControllerServer)
		{
			if (!NetworkServer.active)
			{
				Debug.LogWarning((object)"[Server] function 'System.Void Assets.Scripts.Managers.SessionFriendsManager::OnPlayerLoggedIn(Assets.Scripts.Player.Controller.PlayerControllerServer)' called on client");
				return;
			}
			// Bots are ignored, and so is any login whose response is missing or not OK.
			if (playerControllerServer.IsBot)
			{
				return;
			}
			InternalLoginResponse loginResponse = playerControllerServer.LoginResponse;
			if (loginResponse == null || !loginResponse.IsOk)
			{
				return;
			}
			// A player with no social state goes through the friend-join path without a
			// Disconnected subscription, so no Left notice is sent when that player disconnects.
			if (loginResponse.SocialState == SocialStateType.None)
			{
				HandleFriendJoined(loginResponse, playerControllerServer);
				return;
			}
			// Squad and JoinFriend both depend on FriendId, so an empty id is logged and the
			// player is not tracked.
			if (string.IsNullOrEmpty(loginResponse.FriendId))
			{
				Debug.LogErrorFormat("SessionFriendsManager received empty friend ID for player '{0}' with social status of '{1}'.", loginResponse.PlayerId, loginResponse.SocialState);
				return;
			}
			// The subscription is added before the switch, and OnSocialPlayerDisconnected
			// dispatches on the same SocialState. Any unhandled state throws after the handler is
			// already attached.
			playerControllerServer.Disconnected += OnSocialPlayerDisconnected;
			switch (loginResponse.SocialState)
			{
			case SocialStateType.Squad:
				RegisterSquadMember(loginResponse, playerControllerServer);
				break;
			case SocialStateType.JoinFriend:
				HandleFriendJoined(loginResponse, playerControllerServer);
				break;
			default:
				throw new ArgumentOutOfRangeException();
			}
		}

		[Server]
		private void OnSocialPlayerDisconnected(PlayerControllerServer disconnectedPlayer)
		{
			if (!NetworkServer.active)
			{
				Debug.LogWarning((object)"[Server] function 'System.Void Assets.Scripts.Managers.SessionFriendsManager::OnSocialPlayerDisconnected(Assets.Scripts.Player.Controller.PlayerControllerServer)' called on client");
				return;
			}
			InternalLoginResponse loginResponse = disconnectedPlayer.LoginResponse;
			// Only players whose state was Squad or JoinFriend were subscribed in
			// OnPlayerLoggedIn, so these are the expected cases.
			switch (loginResponse.SocialState)
			{
			case SocialStateType.Squad:
				HandleSquadMemberLeave(disconnectedPlayer);
				break;
			case SocialStateType.JoinFriend:
				HandleFriendLeave(disconnectedPlayer);
				break;
			default:
				throw new ArgumentOutOfRangeException();
			}
		}

		[Server]
		private void HandleFriendLeave(PlayerControllerServer disconnectedPlayer)
		{
			if (!NetworkServer.active)
			{
				Debug.LogWarning((object)"[Server] function 'System.Void Assets.Scripts.Managers.SessionFriendsManager::HandleFriendLeave(Assets.Scripts.Player.Controller.PlayerControllerServer)' called on client");
				return;
			}
			// Only the friend named by FriendId is told about the departure; session friends
			// listed in SocialInfo get no Left notice.
			PlayerControllerServer playerControllerByPlayerId = ServerPlayerManager.GetPlayerControllerByPlayerId(disconnectedPlayer.LoginResponse.FriendId);
			if (!(playerControllerByPlayerId == null))
			{
				SendFriendStatusMessage(playerControllerByPlayerId, disconnectedPlayer.GameServerId, disconnectedPlayer.PlayerName, InSessionFriendType.Friend, InSessionFriendStatusType.Left);
			}
		}

		[Server]
		private void HandleSquadMemberLeave(PlayerControllerServer disconnectedPlayer)
		{
			if (!NetworkServer.active)
			{
				Debug.LogWarning((object)"[Server] function 'System.Void Assets.Scripts.Managers.SessionFriendsManager::HandleSquadMemberLeave(Assets.Scripts.Player.Controller.PlayerControllerServer)' called on client");
				return;
			}
			Squad squad = GetSquadByTeamMemberId(disconnectedPlayer.PlayerId);
			if (squad == null)
			{
				return;
			}
			// Example: in a two-member squad where one member leaves, the count drops to 1, so
			// CloseSquad removes the squad and unhooks the remaining member. The loop below still
			// sends that member the Left notice. If the only member of a pending squad leaves, the
			// count is 0 and the timer stops, so no TimedOut is sent.
			squad.Members.Remove(disconnectedPlayer);
			disconnectedPlayer.UnitSpawned -= OnSquadMemberUnitSpawned;
			if (squad.Members.Count < 2)
			{
				CloseSquad(squad);
			}
			foreach (PlayerControllerServer member in squad.Members)
			{
				SendFriendStatusMessage(member, disconnectedPlayer.GameServerId, disconnectedPlayer.PlayerName, InSessionFriendType.SquadMate, InSessionFriendStatusType.Left);
			}
		}

		[Server]
		public Squad GetSquadByTeamMemberId(string playerId)
		{
			if (!NetworkServer.active)
			{
				Debug.LogWarning((object)"[Server] function 'Assets.Scripts.Managers.SessionFriendsManager/Squad Assets.Scripts.Managers.SessionFriendsManager::GetSquadByTeamMemberId(System.String)' called on client");
				return null;
			}
			// Returns the first squad, pending or complete, that has a member with this PlayerId,
			// or null if there is none.
			return _squads.FirstOrDefault((Squad squad) => squad.Members.Any((PlayerControllerServer server) => server.PlayerId == playerId));
		}

		[Server]
		private void HandleFriendJoined(InternalLoginResponse response, PlayerControllerServer playerThatJoined)
		{
			if (!NetworkServer.active)
			{
				Debug.LogWarning((object)"[Server] function 'System.Void Assets.Scripts.Managers.SessionFriendsManager::HandleFriendJoined(Assets.Scripts.Networking.Meta.Responses.InternalLoginResponse,Assets.Scripts.Player.Controller.PlayerControllerServer)' called on client");
				return;
			}
			// An empty name aborts before any message is sent or JoinSuccess is raised.
			if (string.IsNullOrEmpty(response.Name))
			{
				Debug.LogError((object)"Friend joined event with empty name!");
				return;
			}
			// If the named friend is online, both players get a mutual Friend/Joined notice.
			PlayerControllerServer playerControllerByPlayerId = ServerPlayerManager.GetPlayerControllerByPlayerId(response.FriendId);
			if (playerControllerByPlayerId != null)
			{
				SendFriendStatusMessage(playerControllerByPlayerId, playerThatJoined.GameServerId, playerThatJoined.PlayerName, InSessionFriendType.Friend, InSessionFriendStatusType.Joined);
				SendFriendStatusMessage(playerThatJoined, playerControllerByPlayerId.GameServerId, playerControllerByPlayerId.PlayerName, InSessionFriendType.Friend, InSessionFriendStatusType.Joined);
			}
			if (response.SocialInfo != null && response.SocialInfo.SessionFriends != null)
			{
				// Each listed session friend who is online also gets a mutual notice. An entry
				// equal to FriendId is skipped because that friend was already messaged above.
				for (int i = 0; i < response.SocialInfo.SessionFriends.Length; i++)
				{
					string text = response.SocialInfo.SessionFriends[i];
					if (!(text == response.FriendId))
					{
						PlayerControllerServer sessionFriend = ServerPlayerManager.GetPlayerControllerByPlayerId(text);
						if (!(sessionFriend == null))
						{
							SendFriendStatusMessage(sessionFriend, playerThatJoined.GameServerId, playerThatJoined.PlayerName, InSessionFriendType.Friend, InSessionFriendStatusType.Joined);
							SendFriendStatusMessage(playerThatJoined, sessionFriend.GameServerId, sessionFriend.PlayerName, InSessionFriendType.Friend, InSessionFriendStatusType.Joined);
						}
					}
				}
			}
			// JoinSuccess fires only when the named friend was found, not for session-friend
			// matches alone.
			if (!(playerControllerByPlayerId == null))
			{
				this.JoinSuccess.SafeInvoke(playerThatJoined, playerControllerByPlayerId);
			}
		}

		[Server]
		private void SendFriendStatusMessage(PlayerControllerServer toSendTo, int friendGameServerId, string friendName, InSessionFriendType type, InSessionFriendStatusType status)
		{
			if (!NetworkServer.active)
			{
				Debug.LogWarning((object)"[Server] function 'System.Void Assets.Scripts.Managers.SessionFriendsManager::SendFriendStatusMessage(Assets.Scripts.Player.Controller.PlayerControllerServer,System.Int32,System.String,Assets.Scripts.Types.InSessionFriendType,Assets.Scripts.Types.InSessionFriendStatusType)' called on client");
				return;
			}
			// The message is dropped without a log if there is no player, no connection, or the
			// connection is not ready.
			if (!(toSendTo == null) && !(toSendTo.connectionToClient == null) && toSendTo.connectionToClient.isReady)
			{
				FriendStatusChangedMessage msg = new FriendStatusChangedMessage(friendGameServerId, friendName, type, status);
				// Message id 58 matches the handler that OnStartClient registers on the client.
				toSendTo.connectionToClient.SendByChannel(58, msg, 5);
			}
		}

		[Server]
		private void RegisterSquadMember(InternalLoginResponse response, PlayerControllerServer playerControllerServer)
		{
			if (!NetworkServer.active)
			{
				Debug.LogWarning((object)"[Server] function 'System.Void Assets.Scripts.Managers.SessionFriendsManager::RegisterSquadMember(Assets.Scripts.Networking.Meta.Responses.InternalLoginResponse,Assets.Scripts.Player.Controller.PlayerControllerServer)' called on client");
				return;
			}
			// Example: A logs in with FriendId B, so no squad waits for A and a new squad [A]
			// missing B is opened. When B logs in, that squad matches and is finalized with B.
			Squad pendingSquad = _squads.FirstOrDefault((Squad squad) => squad.MissingSquadMateId == playerControllerServer.PlayerId);
			if (pendingSquad == null)
			{
				HandlePendingSquad(response, playerControllerServer);
			}
			else
			{
				FinalizePendingSquad(pendingSquad, playerControllerServer);
			}
		}

		[Server]
		private void FinalizePendingSquad(Squad pendingSquad, PlayerControllerServer joinedPlayer)
		{
			if (!NetworkServer.active)
			{
				Debug.LogWarning((object)"[Server] function 'System.Void Assets.Scripts.Managers.SessionFriendsManager::FinalizePendingSquad(Assets.Scripts.Managers.SessionFriendsManager/Squad,Assets.Scripts.Player.Controller.PlayerControllerServer)' called on client");
				return;
			}
			// The newcomer and each existing member get mutual SquadMate/Joined notices. The
			// newcomer also gets each member's current unit type and alive state, because those
			// units may have spawned before any UnitSpawned subscription existed.
			foreach (PlayerControllerServer member in pendingSquad.Members)
			{
				SendFriendStatusMessage(member, joinedPlayer.GameServerId, joinedPlayer.PlayerName, InSessionFriendType.SquadMate, InSessionFriendStatusType.Joined);
				SendFriendStatusMessage(joinedPlayer, member.GameServerId, member.PlayerName, InSessionFriendType.SquadMate, InSessionFriendStatusType.Joined);
				if (member.Unit != null)
				{
					SendUnitEvent(joinedPlayer, member.Unit.Type, member.Unit.Damageable.IsAlive);
				}
			}
			pendingSquad.Members.Add(joinedPlayer);
			// Clearing the id stops later logins from matching this squad.
			pendingSquad.MissingSquadMateId = string.Empty;
			// Stopping the timer keeps WaitForSquadTimeout from closing the squad after it has
			// completed.
			StopCoroutine(pendingSquad.TimeoutCoroutine);
			this.SquadSuccess.SafeInvoke(pendingSquad);
			// Subscriptions are added only after the squad is complete, so relayed unit events
			// start with the next spawn.
			foreach (PlayerControllerServer member2 in pendingSquad.Members)
			{
				member2.UnitSpawned += OnSquadMemberUnitSpawned;
			}
		}

		[Server]
		private void OnSquadMemberUnitSpawned(PlayerControllerServer player, BaseUnit baseUnit)
		{
			if (!NetworkServer.active)
			{
				Debug.LogWarning((object)"[Server] function 'System.Void Assets.Scripts.Managers.SessionFriendsManager::OnSquadMemberUnitSpawned(Assets.Scripts.Player.Controller.PlayerControllerServer,BaseUnit)' called on client");
				return;
			}
			// A spawn from a player who is no longer in a squad removes its own subscription.
			Squad squadByTeamMemberId = GetSquadByTeamMemberId(player.PlayerId);
			if (squadByTeamMemberId == null)
			{
				Debug.LogWarning((object)"OnSquadMemberUnitSpawned called on player with no squad!");
				player.UnitSpawned -= OnSquadMemberUnitSpawned;
				return;
			}
			// Every other member gets an alive notice now, and a Died handler is added for each of
			// them. Each handler sends the death notice to the member that was current when it was
			// attached.
			IEnumerable<PlayerControllerServer> enumerable = squadByTeamMemberId.Members.Where((PlayerControllerServer member) => member.PlayerId != player.PlayerId);
			foreach (PlayerControllerServer currentMember in enumerable)
			{
				SendUnitEvent(currentMember, baseUnit.Type, true);
				baseUnit.Damageable.Died += delegate
				{
					SendUnitEvent(currentMember, baseUnit.Type, false);
				};
			}
		}

		[Server]
		private void SendUnitEvent(PlayerControllerServer toSendTo, UnitType unitType, bool isAlive)
		{
			if (!NetworkServer.active)
			{
				Debug.LogWarning((object)"[Server] function 'System.Void Assets.Scripts.Managers.SessionFriendsManager::SendUnitEvent(Assets.Scripts.Player.Controller.PlayerControllerServer,Assets.Scripts.Units.UnitType,System.Boolean)' called on client");
			}
			else
			{
				if (toSendTo == null || toSendTo.connectionToClient == null || !toSendTo.connectionToClient.isReady)
				{
					return;
				}
				SquadMemberUnitMessage squadMemberUnitMessage = new SquadMemberUnitMessage
				{
					UnitType = unitType,
					IsAlive = isAlive
				};
				// Unit updates use message id 59 on the same channel that friend status uses.
				toSendTo.connectionToClient.SendByChannel(59, squadMemberUnitMessage, 5);
			}
		}

		[Server]
		private void HandlePendingSquad(InternalLoginResponse response, PlayerControllerServer joinedPlayer)
		{
			if (!NetworkServer.active)
			{
				Debug.LogWarning((object)"[Server] function 'System.Void Assets.Scripts.Managers.SessionFriendsManager::HandlePendingSquad(Assets.Scripts.Networking.Meta.Responses.InternalLoginResponse,Assets.Scripts.Player.Controller.PlayerControllerServer)' called on client");
				return;
			}
			Squad squad = new Squad();
			// The timer starts before the squad is registered; the coroutine's first step only
			// waits, so the squad is in place before the timer ends.
			squad.TimeoutCoroutine = StartCoroutine(SquadTimedOut(squad));
			squad.MissingSquadMateId = response.FriendId;
			squad.Members.Add(joinedPlayer);
			_squads.Add(squad);
		}

		[Server]
		private IEnumerator SquadTimedOut(Squad pendingSquad)
		{
			if (!NetworkServer.active)
			{
				Debug.LogWarning((object)"[Server] function 'System.Collections.IEnumerator Assets.Scripts.Managers.SessionFriendsManager::SquadTimedOut(Assets.Scripts.Managers.SessionFriendsManager/Squad)' called on client");
				return null;
			}
			return WaitForSquadTimeout(pendingSquad);
		}

		private IEnumerator WaitForSquadTimeout(Squad pendingSquad)
		{
			yield return new WaitForSeconds(PendingSquadTimeoutSeconds);
			foreach (PlayerControllerServer member in pendingSquad.Members)
			{
				// TimedOut notices carry id 0 and an empty name because they refer to no
				// particular player.
				SendFriendStatusMessage(member, 0, string.Empty, InSessionFriendType.SquadMate, InSessionFriendStatusType.TimedOut);
			}
			CloseSquad(pendingSquad);
			this.SquadFailed.SafeInvoke(pendingSquad, InSessionFriendStatusType.TimedOut);
		}

		[Server]
		private void CloseSquad(Squad squadToClose)
		{
			if (!NetworkServer.active)
			{
				Debug.LogWarning((object)"[Server] function 'System.Void Assets.Scripts.Managers.SessionFriendsManager::CloseSquad(Assets.Scripts.Managers.SessionFriendsManager/Squad)' called on client");
				return;
			}
			foreach (PlayerControllerServer member in squadToClose.Members)
			{
				member.UnitSpawned -= OnSquadMemberUnitSpawned;
			}
			// The null check and reset let CloseSquad run on a squad whose timer was already
			// stopped or cleared.
			if (squadToClose.TimeoutCoroutine != null)
			{
				StopCoroutine(squadToClose.TimeoutCoroutine);
				squadToClose.TimeoutCoroutine = null;
			}
			_squads.Remove(squadToClose);
		}

		private void UNetVersion()
		{
		}

		/// <summary>
		/// Nothing is synchronized: OnSerialize writes nothing and returns false, and OnDeserialize
		/// reads nothing.
		/// </summary>
		public override bool OnSerialize(NetworkWriter writer, bool forceAll)
		{
			bool flag = default(bool);
			return flag;
		}

		public override void OnDeserialize(NetworkReader reader, bool initialState)
		{
		}
	}
}
