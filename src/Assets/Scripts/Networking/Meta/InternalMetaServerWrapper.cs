/*
 * Turns game server state into meta server request objects and passes them to
 * InternalMetaServerCommunicator, which does the sending and the server-only check. Every request
 * carries the configured API key and the game version string. The current game session id is kept
 * in one static field. InternalLogin fills it only when it is empty, SetGameSession overwrites it,
 * and ResetGameSession clears it. Round start, round over, player leave and termination requests
 * read that field.
 */
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Networking.Meta.Responses;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Types;
using MideRel.ServerComms.GameServerComms;
using System.Collections.Generic;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta.Requests;
using UnityEngine;

namespace Assets.Scripts.Networking.Meta
{
    public static class InternalMetaServerWrapper
    {
        /// <summary>
        /// Stays null until a login or SetGameSession supplies an id; requests built before then
        /// carry a null GameSessionId.
        /// </summary>
        private static string _gameSessionId;
        /// <summary>
        /// Rounds shorter than this many seconds report a RelativeTime of 0 for leaving players.
        /// </summary>
        private const float MIN_TIME_TO_CALCULATE_RELATIVE = 30f;

        private static string ApiKey => StaticConfigurationManager.GameServerConfiguration.ApiKey;

        private static string Version => StaticConfigurationManager.SharedConfiguration.GameVersion.ToString();

        public static void ResetGameSession()
        {
            _gameSessionId = null;
        }

        public static void SetGameSession(string gameSessionId)
        {
            _gameSessionId = gameSessionId;
        }


        public static void InternalLogin(string sessionToken, string gameSessionId, string playerSessionId, System.Action<Response<InternalLoginResponse>> internalLoginCallback, bool existingSession = false)
        {
            // Only the first login sets the stored id. A later login with a different id does not
            // replace it, although that login's own request still carries the id it was given.
            _gameSessionId = _gameSessionId ?? gameSessionId;
            var request = new InternalLoginRequest(sessionToken, ApiKey, Version) { GameSessionId = gameSessionId, PlayerSessionId = playerSessionId, IsExistingPlayerSession = existingSession };
            InternalMetaServerCommunicator.InternalLogin(request, internalLoginCallback);
        }

        public static void UpdateLootGoblinState(string playerId, string sessionToken, bool didMiss, System.Action<Response<BaseResponse>> callback = null)
        {
            var request = new UpdateLootGoblinStateRequest(sessionToken, ApiKey, Version) { PlayerId = playerId, IsMiss = didMiss };
            InternalMetaServerCommunicator.UpdateLootGoblinForPlayer(request, callback);
        }

        public static void RoundStarted(string mapId, System.Collections.Generic.List<string> monstersPlayerIds, System.Collections.Generic.List<string> armyPlayerIds, System.Action<Response<RoundStartedResponse>> callback)
        {
            var request = new RoundStartedRequest(ApiKey, Version) { GameSessionId = _gameSessionId, MonstersPlayerIds = monstersPlayerIds, ArmyPlayerIds = armyPlayerIds, ServerId = WelrenexNetworkManager.ServerId, MapId = mapId };
            InternalMetaServerCommunicator.RoundStarted(request, callback);
        }

        public static void RoundOver(UnitMetaType winner, int monsterStars, List<RoundEndPlayerData> playersData, System.Action<Response<RoundOverResponse>> callback)
        {
            var request = new RoundOverRequest(ApiKey, Version) { Winner = winner, PlayersData = playersData, ServerId = WelrenexNetworkManager.ServerId, GameSessionId = _gameSessionId, MonsterStars = monsterStars };
            InternalMetaServerCommunicator.RoundOver(request, callback);
        }

        public static void ServerStarted(System.Action<Response<ServerStartedResponse>> callback)
        {
            InternalMetaServerCommunicator.ServerStarted(new ServerStartedRequest(ApiKey, Version) { ServerId = WelrenexNetworkManager.ServerId }, callback);
        }

        public static void PlayerLeft(bool isDisconnect, PlayerControllerServer playerController, System.Action<Response<PlayerLeftResponse>> callback)
        {
            // Seconds elapsed since the round started, or 0 when there is no RoundTimeManager
            // instance.
            var roundTime = RoundTimeManager.Instance != null ? Time.time - RoundTimeManager.Instance.RoundStartTime : 0f;
            // Play time is counted from the later of the player's login and the round start. For
            // example, with Time.time 100 and round start 40, roundTime is 60. A login at 70 gives
            // a play time of 30; a login at 20 is capped to 40 and gives 60.
            var playTime = Time.time - Mathf.Max(playerController.LoginTime, Time.time - roundTime);
            var request = new PlayerLeftInternalRequest(playerController.SessionToken, ApiKey, Version)
            {
                GameSessionId = _gameSessionId, PlayerId = playerController.PlayerId, ServerId = WelrenexNetworkManager.ServerId, IsDisconnect = isDisconnect,
                RelativeTime = roundTime < MIN_TIME_TO_CALCULATE_RELATIVE ? 0f : Mathf.Clamp01(playTime / roundTime),
            };
            InternalMetaServerCommunicator.PlayerLeft(request, callback);
        }

        public static void GameSessionTerminated()
        {
            // The request is built before ResetGameSession runs, so it still carries the session
            // id that is about to be cleared.
            InternalMetaServerCommunicator.GameSessionTerminated(new ProcessTerminatedRequest(ApiKey, Version) { GameSessionId = _gameSessionId, ServerId = WelrenexNetworkManager.ServerId });
            ResetGameSession();
        }
    }
}
