using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Networking.Meta.Responses;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Types;
using MideRel.ServerComms.GameServerComms;
using System.Collections.Generic;

namespace Assets.Scripts.Networking.Meta
{
    public static class InternalMetaServerWrapper
    {
        private static string _gameSessionId;
        private const float MIN_TIME_TO_CALCULATE_RELATIVE = 30f;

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
        }

        public static void UpdateLootGoblinState(string playerId, string sessionToken, bool didMiss, System.Action<Response<BaseResponse>> callback = null)
        {
        }

        public static void RoundStarted(string mapId, System.Collections.Generic.List<string> monstersPlayerIds, System.Collections.Generic.List<string> armyPlayerIds, System.Action<Response<RoundStartedResponse>> callback)
        {
        }

        public static void RoundOver(UnitMetaType winner, int monsterStars, List<RoundEndPlayerData> playersData, System.Action<Response<RoundOverResponse>> callback)
        {
        }

        public static void ServerStarted(System.Action<Response<ServerStartedResponse>> callback)
        {
        }

        public static void PlayerLeft(bool isDisconnect, PlayerControllerServer playerController, System.Action<Response<PlayerLeftResponse>> callback)
        {
        }

        public static void GameSessionTerminated()
        {
        }
    }
}
