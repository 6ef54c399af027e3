using System;
using Assets.Scripts.Networking.Meta.Requests;
using Assets.Scripts.Networking.Meta.Responses;
using MideRel.Configuration.Concrete;
using MideRel.Configuration.Data;
using MideRel.ServerComms.EventArguments;
using MideRel.ServerComms.GameServerComms;

public static class MetaServerCommunicator
{
    #region Event handlers and hooks

    /// <summary>
    /// Static events keep each subscriber alive until it unsubscribes, so short-lived listeners
    /// must remove their handlers.
    /// </summary>
    public static event Action<ServerResponse> Error;
    public static event Action<ServerResponse> ReceivedResponse;
    public static event Action<ServerRequestEventArgs> SendRequest;

    #endregion

    #region Server and client operation parameters

    /// <summary>
    /// One communicator and one endpoint are shared by every call below. It is assigned only in the
    /// static constructor.
    /// </summary>
    private static readonly GameServerCommunicator GameServerCommunicator;

    #endregion

    #region Constructor

    /// <summary>
    /// Runs once, on first use of any member, and reads the configuration at that point. If it
    /// throws, the type stays unusable and every later call raises TypeInitializationException.
    /// </summary>
    static MetaServerCommunicator()
    {
        var configurationManager = new ConfigurationManager(ConfigurationSettings.Instance.Data);
        var metaServerConfiguration = configurationManager.GetConfiguration<Assets.Scripts.Networking.Meta.ClientConfiguration>();
        GameServerCommunicator = new GameServerCommunicator(metaServerConfiguration.MetaServerEndpoint, null);

        // Subscribed once for the life of the process and never removed. Every request from any
        // method below passes through these three relays.
        GameServerCommunicator.OnSendRequest += OnSendRequest;
        GameServerCommunicator.OnReceivedResponse += OnReceivedResponse;
        GameServerCommunicator.OnError += OnError;
    }

    #endregion

    #region Event handler implementations

    private static void OnError(ServerResponse serverResponse)
    {
        // This is an extension-method call, so it compiles and runs even while Error has no
        // subscribers and is null. What happens in that case is up to SafeInvoke.
        Error.SafeInvoke(serverResponse, true);
    }

    private static void OnReceivedResponse(ServerResponse serverResponse)
    {
        ReceivedResponse.SafeInvoke(serverResponse, true);
    }

    private static void OnSendRequest(ServerRequestEventArgs serverRequestEventArgs)
    {
        SendRequest.SafeInvoke(serverRequestEventArgs, true);
    }

    #endregion

    #region Public API

    /// <summary>
    /// Send v2/login request to the meta server.
    /// </summary>
    /// <param name="callback">Callback to invoke after the first communication.</param>
    public static void Login(LoginRequest request, Action<Response<LoginResponse>> callback)
    {
        // A null request returns here without sending and without invoking the callback, so a
        // caller waiting on the callback gets nothing. No other method below checks for null; they
        // pass the request straight to SendRequest.
        if (request == null)
        {
            return;
        }

        // The route string alone selects the server action. Routes carry their own version prefix,
        // and "v2" here is independent of the "v1" routes below.
        GameServerCommunicator.SendRequest("v2/login", request, callback);
    }

    /// <summary>
    /// Update a user's device token on the meta server.
    /// </summary>
    /// <param name="callback">Callback to invoke after the first communication.</param>
    public static void UpdateDeviceToken(UpdateDeviceTokenRequest request, Action<Response<BaseResponse>> callback)
    {
        GameServerCommunicator.SendRequest("v2/update_device_token", request, callback);
    }

    /// <summary>
    /// Call the meta server to ask for a game server endpoint based on the user preferences.
    /// </summary>
    /// <param name="request">Request parameters. </param>
    /// <param name="callback">Callback to invoke after the first communication.</param>
    public static void GetGameServerToConnect(GetGameServerToConnectRequest request, Action<Response<MatchmakingResponse>> callback)
    {
        GameServerCommunicator.SendRequest("v1/matchmake", request, callback);
    }

    /// <param name="request">The name the user is wanting to set.</param>
    /// <param name="callback">Callback to invoke after the first communication.</param>
    public static void SetName(SetNameRequest request, Action<Response<BaseResponse>> callback)
    {
        GameServerCommunicator.SendRequest("v1/set_name", request, callback);
    }

    public static void UpgradeItem(UpgradeItemRequest request, Action<Response<UpgradeItemResponse>> callback)
    {
        GameServerCommunicator.SendRequest("v1/upgrade_item", request, callback);
    }

    /// <summary>
    /// The route is "open_chest", while OpenChest below uses "claim_chest". Method names do not map
    /// one-to-one onto route names.
    /// </summary>
    public static void UnlockArmyChest(ArmyChestRequest request, Action<Response<UnlockArmyChestResponse>> callback)
    {
        GameServerCommunicator.SendRequest("v1/open_chest", request, callback);
    }

    /// <summary>
    /// This method takes the same request and response types as OpenChest. Only the route,
    /// "force_claim_chest", tells the two apart.
    /// </summary>
    public static void OpenArmyChestWithGems(ArmyChestRequest request, Action<Response<OpenChestResponse>> callback)
    {
        GameServerCommunicator.SendRequest("v1/force_claim_chest", request, callback);
    }

    public static void OpenChest(ArmyChestRequest request, Action<Response<OpenChestResponse>> callback)
    {
        GameServerCommunicator.SendRequest("v1/claim_chest", request, callback);
    }

    /// <summary>
    /// Call the server asking for the current free chests. If there's no free chest the response should return null for free chest. Otherwise will return exactly 1 chest, the oldest one.
    /// </summary>
    public static void OpenFreeChest(BaseUserRequest request, Action<Response<OpenFreeChestResponse>> callback)
    {
        GameServerCommunicator.SendRequest("v1/claim_free_chest", request, callback);
    }

    /// <summary>
    /// The player needs to have a Crown item in the inventory.
    /// The mutation chest will be delivered after a number of sessions.
    /// 
    /// This should be called if the player finished having the chest delivered.
    /// </summary>
    public static void OpenMutationChest(BaseUserRequest request, Action<Response<OpenCrownChestResponse>> callback)
    {
        GameServerCommunicator.SendRequest("v1/claim_crown_chest", request, callback);
    }

    /// <summary>
    /// Call the server asking chest details, such as drops, related with the specific chest provide by Id.
    /// </summary>
    public static void GetChestDetails(GetChestDetailsRequest request, Action<Response<GetChestDetailsResponse>> callback)
    {
        GameServerCommunicator.SendRequest("v1/get_chest_details", request, callback);
    }

    /// <summary>
    /// Call the server asking the global leaderboards (Trophies and Damage).
    /// Also will return if the user is on Diamond League along the day the season starts.
    /// </summary>
    public static void GetGlobalLeaderboards(BaseUserRequest request, Action<Response<GetGlobalLeaderboardsResponse>> callback)
    {
        GameServerCommunicator.SendRequest("v1/get_global_leaderboard", request, callback);
    }

    /// <summary>
    /// The player needs to have a monster
    /// The monster chest will be delivered after x waves.
    /// This should be called if the player finished having the chest delivered.
    /// </summary>
    public static void OpenMonsterChest(BaseUserRequest request, Action<Response<OpenMonsterChestResponse>> callback)
    {
        GameServerCommunicator.SendRequest("v1/claim_monster_chest", request, callback);
    }

    public static void SetEquippedItems(SetEquippedItemsRequest request, Action<Response<BaseResponse>> callback)
    {
        GameServerCommunicator.SendRequest("v1/set_equipped_items", request, callback);
    }

    public static void StartTransaction(StartTransactionRequest request, Action<Response<StartTransactionResponse>> callback)
    {
        GameServerCommunicator.SendRequest("v1/start_transaction", request, callback);
    }

    /// <summary>
    /// The method name is spelled this way. Callers must use it as written.
    /// </summary>
    public static void ProcessTranscation(ProcessTransactionRequest request, Action<Response<ProcessTransactionResponse>> callback)
    {
        GameServerCommunicator.SendRequest("v1/process_transaction", request, callback);
    }

    public static void CancelTransaction(CancelTransactionRequest request, Action<Response<BaseResponse>> callback)
    {
        GameServerCommunicator.SendRequest("v1/cancel_transaction", request, callback);
    }

    public static void BuyInnerPackage(BuyInnerPackageRequest request, Action<Response<BuyInnerPackageResponse>> callback)
    {
        GameServerCommunicator.SendRequest("v1/buy_inner_package", request, callback);
    }

    /// <summary>
    /// This reuses the inner-package request and response types. Only the route differs from
    /// BuyInnerPackage.
    /// </summary>
    public static void BuySpecialOfferPackage(BuyInnerPackageRequest request, Action<Response<BuyInnerPackageResponse>> callback)
    {
        GameServerCommunicator.SendRequest("v1/buy_special_offer_package", request, callback);
    }

    /// <summary>
    /// Ask for the special offers store (Daily Deals).
    /// </summary>
    public static void ReprocessSpecialOfferStore(BaseUserRequest request, Action<Response<ReprocessSpecialOffersStoreResponse>> callback)
    {
        GameServerCommunicator.SendRequest("v1/reprocess_special_offer_packages", request, callback);
    }

    /// <summary>
    /// Ask for the chests status, to see if any additional update have been processed.
    /// </summary>
    public static void ReprocessChests(BaseUserRequest request, Action<Response<ReprocessChestsResponse>> callback)
    {
        GameServerCommunicator.SendRequest("v1/reprocess_chests", request, callback);
    }

    public static void JoinFriendSession(JoinFriendRequest request, Action<Response<JoinFriendResponse>> callback)
    {
        GameServerCommunicator.SendRequest("v1/join_to_friend", request, callback);
    }

    public static void InviteFriendToSquad(BaseFriendInteractionRequest request, Action<Response<InviteFriendToSquadResponse>> callback)
    {
        GameServerCommunicator.SendRequest("v1/squad_invite", request, callback);
    }

    public static void RespondToFriendRequest(RespondFriendRequestRequest request, Action<Response<RespondFriendRequestResponse>> callback)
    {
        GameServerCommunicator.SendRequest("v1/friend_request_message", request, callback);
    }

    public static void GetFriends(BaseUserRequest request, Action<Response<GetFriendsDataResponse>> callback)
    {
        GameServerCommunicator.SendRequest("v1/get_friends", request, callback);
    }

    /// <summary>
    /// The response type is shared with JoinFriendSession, so a handler written for one can read
    /// the other.
    /// </summary>
    public static void HandleSquadRequest(HandleSquadInviteRequest request, Action<Response<JoinFriendResponse>> callback)
    {
        GameServerCommunicator.SendRequest("v1/squad_message", request, callback);
    }

    public static void UpdateTutorialPhase(UpdateTutorialPhaseRequest request, Action<Response<UpdateTutorialPhaseResponse>> callback)
    {
        GameServerCommunicator.SendRequest("v1/update_tutorial_phase", request, callback);
    }

    public static void OpenLootGoblinChest(BaseUserRequest request, Action<Response<OpenChestResponse>> callback)
    {
        // This is one of only two "v2" routes in this class, alongside login.
        GameServerCommunicator.SendRequest("v2/claim_lg_chest", request, callback);
    }

    #endregion
}
