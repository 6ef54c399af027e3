/*
 * Sends the game server's internal requests to the meta server. Each public method first checks
 * WelrenexNetworkManager.IsServer; off the server it logs an error and returns without sending and
 * without invoking the callback. On the server it posts the request to a fixed relative path
 * through one shared GameServerCommunicator built from the configured internal endpoint. Server
 * start, round start and round over check DevMode: when it is true, nothing is sent and the
 * callback gets an Ok response built locally instead. Login, loot goblin update, player leave and
 * session termination always go to the endpoint.
 */
using System;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta.Requests;
using Assets.Scripts.Networking.Meta.Responses;
using MideRel.ServerComms.GameServerComms;
using UnityEngine;

public static class InternalMetaServerCommunicator
{
    /// <summary>
    /// Created once in the static constructor and used by every request method.
    /// </summary>
    private static readonly GameServerCommunicator GameServerCommunicator;

    static InternalMetaServerCommunicator()
    {
        // Runs before the first member of the class is used, so the endpoint is read from
        // StaticConfigurationManager at that moment and not again later.
        GameServerCommunicator = new GameServerCommunicator(StaticConfigurationManager.GameServerConfiguration.InternalMetaServerEndpoint, null);
    }

    public static void InternalLogin(InternalLoginRequest request, Action<Response<InternalLoginResponse>> callback)
    {
        // Callers on a client get no callback at all, so code that waits for the response must
        // only run on the server.
        if (!WelrenexNetworkManager.IsServer)
        {
            Debug.LogError($"InternalLogin Expected to be called from server only!");
            return;
        }

        GameServerCommunicator.SendRequest("v1/internal_login", request, callback);
    }

    public static void UpdateLootGoblinForPlayer(UpdateLootGoblinStateRequest request, Action<Response<BaseResponse>> callback)
    {
        if (!WelrenexNetworkManager.IsServer)
        {
            Debug.LogError($"UpdateLootGoblinForPlayer Expected to be called from server only!");
            return;
        }

        GameServerCommunicator.SendRequest("v1/update_lg", request, callback);
    }
    
    public static void RoundOver(RoundOverRequest request, Action<Response<RoundOverResponse>> callback)
    {
        if (!WelrenexNetworkManager.IsServer)
        {
            Debug.LogError($"RoundOver Expected to be called from server only!");
            return;
        }

        // Only a true DevMode swaps in the fake reply; any other value sends the real request.
        if (StaticConfigurationManager.GameServerConfiguration.DevMode == true)
        {
            FakeRoundOver(callback);
        }
        else
        {
            GameServerCommunicator.SendRequest("v1/round_end", request, callback);
        }
    }

    public static void RoundStarted(RoundStartedRequest request, Action<Response<RoundStartedResponse>> callback)
    {
        if (!WelrenexNetworkManager.IsServer)
        {
            Debug.LogError($"RoundStarted Expected to be called from server only!");
            return;
        }
        
        if (StaticConfigurationManager.GameServerConfiguration.DevMode == true)
        {
            FakeRoundStarted(callback);
        }
        else
        {
            GameServerCommunicator.SendRequest("v1/round_start", request, callback);
        }
    }

    public static void ServerStarted(ServerStartedRequest request, Action<Response<ServerStartedResponse>> callback)
    {
        if (!WelrenexNetworkManager.IsServer)
        {
            Debug.LogError($"ServerStarted Expected to be called from server only!");
            return;
        }
        
        if (StaticConfigurationManager.GameServerConfiguration.DevMode == true)
        {
            FakeServerStarted(callback);
        }
        else
        {
            GameServerCommunicator.SendRequest("v1/server_start", request, callback);
        }
    }

    public static void PlayerLeft(PlayerLeftInternalRequest request, Action<Response<PlayerLeftResponse>> callback)
    {
        if (!WelrenexNetworkManager.IsServer)
        {
            Debug.LogError($"PlayerLeft Expected to be called from server only!");
            return;
        }

        GameServerCommunicator.SendRequest("v1/player_leave", request, callback);
    }
    
    public static void GameSessionTerminated(ProcessTerminatedRequest request)
    {
        if (!WelrenexNetworkManager.IsServer)
        {
            Debug.LogError($"GameSessionTerminated Expected to be called from server only!");
            return;
        }

        // The type arguments are written out because a null callback leaves nothing to infer them
        // from. No caller receives the response to this request.
        GameServerCommunicator.SendRequest<ProcessTerminatedRequest, BaseResponse>("v1/game_session_terminate", request, null);
    }

    /// <summary>
    /// Builds a server start reply with fixed caps of 12 player sessions and 2 monsters per game
    /// session. The timing values are copied from the GlobalConfigManager singleton, so a dev run
    /// uses the local config.
    /// </summary>
    private static void FakeServerStarted(Action<Response<ServerStartedResponse>> callback)
    {
        var roundStartedResponse = new ServerStartedResponse
        {
            StatusCode = Assets.Scripts.Networking.Meta.Types.StatusCodeType.Ok,
            ServerParams = new Assets.Scripts.Networking.Meta.Objects.ServerParams
            {
                MaxPlayerSessionsPerGameSession = 12,
                MaxMonstersPerGameSession = 2,
                PlayerRespawnTime = MonoSingleton<GlobalConfigManager>.instance.PlayerRespawnTime,
                RoundOverTime = MonoSingleton<GlobalConfigManager>.instance.RoundOverTime,
                UnitSelectionTime = MonoSingleton<GlobalConfigManager>.instance.InitialUnitSelectionTime,
                RoundTime = MonoSingleton<GlobalConfigManager>.instance.RoundTime,
                ArcadeModeDestructionPercentage = MonoSingleton<GlobalConfigManager>.instance.ArcadeModeDestructionPercentage,
            },
            Timestamp = DateTime.Now.Second,
        };

        // Wraps the fake payload in a ServerResponse whose body is the payload's ToString text, so
        // the callback gets the same wrapper shape as a real reply.
        var serverRespond = new ServerResponse(1, ResponseStatusType.Ok, roundStartedResponse.ToString(), string.Empty, 0);
        callback.SafeInvoke(new Response<ServerStartedResponse>(serverRespond, roundStartedResponse), true);
    }

    private static void FakeRoundStarted(Action<Response<RoundStartedResponse>> callback)
    {
        var playersNewMutationPointState = new System.Collections.Generic.Dictionary<string, int>();
        // Adds one entry per player in ServerPlayerManager.AllPlayers. Each entry gets a random
        // mutation point value from 0 to 99, since the integer Range excludes its upper bound.
        // Dictionary.Add throws if two players share a PlayerId.
        foreach (var player in Assets.Scripts.Networking.ServerPlayerManager.AllPlayers)
        {
            playersNewMutationPointState.Add(player.PlayerId, UnityEngine.Random.Range(0, 100));
        }

        var roundStartedResponse = new RoundStartedResponse
        {
            StatusCode = Assets.Scripts.Networking.Meta.Types.StatusCodeType.Ok,
            PlayersNewMutationPointState = playersNewMutationPointState
        };

        var serverRespond = new ServerResponse(1, ResponseStatusType.Ok, roundStartedResponse.ToString(), string.Empty, 0);
        callback.SafeInvoke(new Response<RoundStartedResponse>(serverRespond, roundStartedResponse), true);
    }

    private static void FakeRoundOver(Action<Response<RoundOverResponse>> callback)
    {
        var playersNewMutationPointState = new System.Collections.Generic.Dictionary<string, int>();
        var playersData = new System.Collections.Generic.List<Assets.Scripts.Networking.Meta.Objects.RoundOverPlayerResult>();
        foreach (var player in Assets.Scripts.Networking.ServerPlayerManager.AllPlayers)
        {
            // Uses the same random 0 to 99 mutation points as the fake round start, so the values
            // differ between the two calls.
            playersNewMutationPointState.Add(player.PlayerId, UnityEngine.Random.Range(0, 100));

            // Keeps the player's current PlayerRank as TotalRankPoints and awards a random 10 to
            // 59 rank points, a fixed 2 crown points and no chests.
            var playerData = new Assets.Scripts.Networking.Meta.Objects.RoundOverPlayerResult
            {
                ChestType = Assets.Scripts.Networking.Meta.Types.ChestType.None,
                CrownPoints = 2,
                Id = player.PlayerId,
                TotalRankPoints = player.PlayerRank,
                RankPoints = UnityEngine.Random.Range(10, 60),
                ReceivedCrownChest = false,
                ReceivedMonsterChest = false,
            };
            playersData.Add(playerData);
        }

        // The per-player results are turned into an array because the response field takes one. An
        // empty player list gives an empty array and an empty dictionary.
        var roundOverResponse = new RoundOverResponse
        {
            StatusCode = Assets.Scripts.Networking.Meta.Types.StatusCodeType.Ok,
            PlayersNewMutationPointState = playersNewMutationPointState,
            PlayersData = playersData.ToArray(),
        };

        var serverRespond = new ServerResponse(1, ResponseStatusType.Ok, roundOverResponse.ToString(), string.Empty, 0);
        callback.SafeInvoke(new Response<RoundOverResponse>(serverRespond, roundOverResponse), true);
    }
}
