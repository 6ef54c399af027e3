/*
 * A static front end to the meta server. Each public method builds a request, sends it through
 * MetaServerCommunicator, and passes the response back to the caller's callback. On success, most
 * methods also raise a static event or update PlayerMetaStateClientManager. Login has to run
 * first. It collects the player's external ids (device, the social services local user and, when
 * available, Facebook), sends them to the server, and keeps the returned session token and the
 * platform. Every later request is built from that token and platform. All state here is static,
 * so the process holds one session at a time, and a new login replaces the token every other call
 * uses.
 */
namespace Assets.Scripts.Networking.Meta
{
    using System;
    using System.Collections.Generic;
    using Assets.Scripts.Analytics.Events.Data;
    using Assets.Scripts.Facebook;
    using Assets.Scripts.Managers;
    using Assets.Scripts.Networking.Meta.Data;
    using Assets.Scripts.Networking.Meta.Objects;
    using Assets.Scripts.Networking.Meta.Objects.Store;
    using Assets.Scripts.Networking.Meta.Requests;
    using Assets.Scripts.Networking.Meta.Responses;
    using Assets.Scripts.Networking.Meta.Types;
    using Assets.Scripts.Social.Data.Types;
    using Assets.Scripts.Types;
    using Assets.Scripts.Units;
    using Assets.Scripts.Utils;
    using MideRel.Billing.ProductObject;
    using MideRel.PriteRix;
    using MideRel.ServerComms.GameServerComms;
    using RSG;
    using UnityEngine;

    /// <summary>
    /// Callers do not wait for results; they receive each outcome through a callback. In most
    /// methods the caller's callback runs before the matching event. Login and the two handlers
    /// that update client state are the exceptions: their work runs before the caller's callback,
    /// so that callback already sees the updated data.
    /// </summary>
    public static class MetaServerWrapper
    {
        /// <summary>
        /// Push token from the last Login call; it is kept so the Facebook success and failure
        /// handlers can send it later.
        /// </summary>
        private static string _pushToken;
        /// <summary>
        /// Session token from the last successful login. Every request after login is built with
        /// it, and it stays null until a login succeeds.
        /// </summary>
        private static string _sessionToken;
        /// <summary>
        /// Platform copied from the last login request. Device token and transaction requests send
        /// it again so the server sees the same platform the session was opened with.
        /// </summary>
        private static PlatformType _platform;

        /// <summary>
        /// Caller callback and id list from Login, kept because the Facebook flow finishes
        /// asynchronously in separate handlers.
        /// </summary>
        private static Action<Response<LoginResponse>> _loginCallback;
        private static List<ExternalId> _externalIds;

        /// <summary>
        /// Data from the last successful login. Its setter is public, so code outside this class
        /// can replace it.
        /// </summary>
        public static LoginResponse LoginResponse { get; set; }
        /// <summary>
        /// True from the start of a game server lookup until its response has been handled; see
        /// GetGameServerToConnect.
        /// </summary>
        public static bool IsConnectingToGameServer { get; private set; }

        /// <summary>
        /// Raised with the chosen name, only after both the transport and the server report
        /// success.
        /// </summary>
        public static event Action<string> NameSet;

        public static event Action<LoginResponse> LoggedIn;

        /// <summary>
        /// Shared by the army, loot goblin, free, crown and monster chest calls. The free, crown
        /// and monster methods pass their own response types here as OpenChestResponse.
        /// </summary>
        public static event Action<OpenChestResponse> OpenedChest;

        public static event Action<OpenedArmyChestWithGemsData, OpenChestResponse> OpenedChestWithGems;

        /// <summary>
        /// Raised by both BuyInnerPackage and BuySpecialOfferPackage.
        /// </summary>
        public static event Action<InternalStorePackageData, BuyInnerPackageResponse> PurchasedInnerPackage;

        public static event Action<int> UnlockChest;

        public static event Action<GetFriendsDataResponse> GotFriends;

        public static event Action<BaseFriendData, FriendRequestActionType> RespondedToFriendRequest;

        public static event Action<BaseFriendData, JoinFriendResponse> JoinFriendRequestResponse;

        public static event Action<BaseFriendData, InviteFriendToSquadResponse> InviteSquadRequestResponse;

        public static event Action<string, RealtimeSquadDataType> HandleSquadRequestInviteResponse;

        /// <summary>
        /// Starts login. The device id always goes first in the id list. If the player was logged
        /// in to Facebook before, the method first tries a silent Facebook login (the false
        /// argument) and attaches the Facebook id when that works. Otherwise it sends the login
        /// right away. Calling Login again starts a new id list and replaces the stored callback
        /// and push token.
        /// </summary>
        public static void Login(string pushToken, Action<Response<LoginResponse>> loginCallback)
        {
            string deviceId = SystemInfo.deviceUniqueIdentifier;

            _pushToken = pushToken;
            _loginCallback = loginCallback;
            _externalIds = new List<ExternalId>();

            _externalIds.Add(new ExternalId(deviceId, IdType.Device));
            // The social services user is optional. When it exists, its id is sent tagged as
            // IdType.Twitter.
            if (CobraSocialGameServicesManager.LocalUser != null)
            {
                _externalIds.Add(new ExternalId(CobraSocialGameServicesManager.LocalUser.Id, IdType.Twitter));
            }

            // Facebook is initialised on every login, even when no Facebook login is attempted.
            FacebookWrapper.Initialize();

            // A saved flag from an earlier Facebook login decides whether to attempt one now, so
            // first-time players never see a Facebook step here.
            if (PlayerPrefUtil.GetWasLoggedInToFacebook())
            {
                FacebookWrapper.Login(false, null)
                    .Catch(OnLoggeInToFaceboolFlowFailed)
                    .Done(OnLoggedInToFacebookSuccess);
            }
            else
            {
                LoginInternal(_externalIds, _loginCallback, _pushToken);
            }
        }

        /// <summary>
        /// A failed Facebook login does not stop the game login. The server login is sent with the
        /// device and social ids already collected.
        /// </summary>
        private static void OnLoggeInToFaceboolFlowFailed(Exception exception)
        {
            LoginInternal(_externalIds, _loginCallback, _pushToken);
        }

        /// <summary>
        /// This handler checks IsLoggedInToFacebook again before adding the Facebook id, so
        /// reaching it does not on its own put a Facebook id in the request.
        /// </summary>
        private static void OnLoggedInToFacebookSuccess()
        {
            if (FacebookWrapper.IsLoggedInToFacebook)
            {
                // The Facebook id carries the scoped user id, the display name and the access
                // token.
                _externalIds.Add(new ExternalId(FacebookWrapper.Userdata.ScopedId, IdType.Facebook, FacebookWrapper.Userdata.Name, FacebookWrapper.AccessTocken));
            }

            LoginInternal(_externalIds, _loginCallback, _pushToken);
        }

        /// <summary>
        /// Builds the login request from the given ids. The platform is fixed to Android. The time
        /// zone is sent as the whole-hour part of the UTC offset only: +05:30 is sent as 5 and
        /// -03:30 as -3.
        /// </summary>
        private static LoginRequest CreateFacebookRequest(List<ExternalId> externalIds, string pushToken)
        {
            LoginRequest request = new LoginRequest
            {
                ExternalIds = externalIds,
                Platform = PlatformType.Android,
                GameVersion = StaticConfigurationManager.SharedConfiguration.GameVersion,
                Timezone = TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).Hours,
                DeviceToken = pushToken,
                IsNewSession = _isNewSession,
                SDKVersion = StaticConfigurationManager.BuildConfiguration.BundleVersion,
                OperatingSystem = SystemInfo.operatingSystem,
                IDFA = PriteRixUtil.GetAdvertisingIdentifier()
            };

            return request;
        }

        /// <summary>
        /// Sends the login. The result counts as a success only when both the transport
        /// (response.IsOk) and the server payload (ResponseData.IsOk) report ok.
        /// </summary>
        private static void LoginInternal(List<ExternalId> externalIds, Action<Response<LoginResponse>> loginCallback, string pushToken)
        {
            LoginRequest request = CreateFacebookRequest(externalIds, pushToken);

            // Stored before the request is sent, so it is set even if this login fails.
            _platform = request.Platform;

            MetaServerCommunicator.Login(
                request,
                (response) =>
                    {
                        if (response.IsOk && response.ResponseData.IsOk)
                        {
                            // An empty token is only logged. It is still stored and LoggedIn is
                            // still raised, so later requests would carry that empty token.
                            if (string.IsNullOrEmpty(response.ResponseData.SessionToken))
                            {
                                Debug.LogError("Received NULL session token from server");
                            }

                            // Cleared only on success, so a failed login sends IsNewSession as
                            // true again on the next attempt.
                            _isNewSession = false;
                            LoginResponse = response.ResponseData;
                            _sessionToken = response.ResponseData.SessionToken;
                            // LoggedIn subscribers run before the caller's callback, and the
                            // session token and LoginResponse are already updated when they run.
                            LoggedIn.SafeInvoke(LoginResponse);
                        }

                        // The caller's callback runs on both success and failure, so it must check
                        // IsOk itself.
                        loginCallback.SafeInvoke(response);
                    });
        }

        /// <summary>
        /// Sends a name change for the current session. NameSet reports the name that was
        /// requested, not one read back from the server response.
        /// </summary>
        public static void SetName(string selectedName, Action<Response<BaseResponse>> setNameCallback)
        {
            SetNameRequest request = new SetNameRequest(_sessionToken)
            {
                Name = selectedName
            };

            MetaServerCommunicator.SetName(request, (response) =>
            {
                setNameCallback.SafeInvoke(response);

                if (response.IsOk && response.ResponseData.IsOk)
                {
                    NameSet.SafeInvoke(selectedName);
                }
            });
        }

        public static void GetGlobalLeaderboards(Action<Response<GetGlobalLeaderboardsResponse>> callback)
        {
            BaseUserRequest request = new BaseUserRequest(_sessionToken);
            MetaServerCommunicator.GetGlobalLeaderboards(request, callback);
        }

        /// <summary>
        /// Asks the server to unlock the army chest at the given index. After a fully successful
        /// response, UnlockChest is raised with the same index.
        /// </summary>
        public static void UnlockArmyChest(int index, Action<Response<UnlockArmyChestResponse>> unlockChestCallback)
        {
            ArmyChestRequest request = new ArmyChestRequest(_sessionToken)
            {
                Index = index
            };

            MetaServerCommunicator.UnlockArmyChest(request, (response) =>
            {
                unlockChestCallback.SafeInvoke(response);
                if (response.IsOk && response.ResponseData.IsOk)
                {
                    UnlockChest.SafeInvoke(index);
                }
            });
        }

        /// <summary>
        /// Opens the army chest at the given index. It uses the same ArmyChestRequest shape as
        /// unlocking, with only the endpoint changed.
        /// </summary>
        public static void OpenArmyChest(int index, Action<Response<OpenChestResponse>> openChestCallback)
        {
            ArmyChestRequest request = new ArmyChestRequest(_sessionToken)
            {
                Index = index
            };

            MetaServerCommunicator.OpenChest(request, (response) =>
            {
                openChestCallback.SafeInvoke(response);
                if (response.IsOk && response.ResponseData.IsOk)
                {
                    OpenedChest.SafeInvoke(response.ResponseData);
                }
            });
        }

        public static void OpenLootGoblinChest(Action<Response<OpenChestResponse>> openChestCallback)
        {
            BaseUserRequest request = new BaseUserRequest(_sessionToken);

            MetaServerCommunicator.OpenLootGoblinChest(request, (response) =>
            {
                openChestCallback.SafeInvoke(response);
                if (response.IsOk && response.ResponseData.IsOk)
                {
                    OpenedChest.SafeInvoke(response.ResponseData);
                }
            });
        }

        /// <summary>
        /// Uses only the Index from the data object for the request. The whole object is handed to
        /// OpenedChestWithGems together with the server response.
        /// </summary>
        public static void OpenArmyChestWithGems(OpenedArmyChestWithGemsData openedArmyChestWithGemsData, Action<Response<OpenChestResponse>> openChestCallback)
        {
            ArmyChestRequest request = new ArmyChestRequest(_sessionToken)
            {
                Index = openedArmyChestWithGemsData.Index
            };

            MetaServerCommunicator.OpenArmyChestWithGems(request, (response) =>
            {
                openChestCallback.SafeInvoke(response);
                if (response.IsOk && response.ResponseData.IsOk)
                {
                    OpenedChestWithGems.SafeInvoke(openedArmyChestWithGemsData, response.ResponseData);
                }
            });
        }

        public static void OpenFreeChest(Action<Response<OpenFreeChestResponse>> openChestCallback)
        {
            BaseUserRequest request = new BaseUserRequest(_sessionToken);

            MetaServerCommunicator.OpenFreeChest(request, (response) =>
            {
                openChestCallback.SafeInvoke(response);
                if (response.IsOk && response.ResponseData.IsOk)
                {
                    OpenedChest.SafeInvoke(response.ResponseData);
                }
            });
        }

        /// <summary>
        /// The crown chest is requested through the communicator's OpenMutationChest call.
        /// </summary>
        public static void OpenCrownChest(Action<Response<OpenCrownChestResponse>> openChestCallback)
        {
            BaseUserRequest request = new BaseUserRequest(_sessionToken);

            MetaServerCommunicator.OpenMutationChest(request, (response) =>
            {
                openChestCallback.SafeInvoke(response);
                if (response.IsOk && response.ResponseData.IsOk)
                {
                    OpenedChest.SafeInvoke(response.ResponseData);
                }
            });
        }

        public static void GetChestDetails(int chestType, Action<Response<GetChestDetailsResponse>> detailsResponse)
        {
            var request = new GetChestDetailsRequest(_sessionToken)
            {
                ChestType = chestType
            };

            MetaServerCommunicator.GetChestDetails(request, detailsResponse);
        }

        public static void OpenMonsterChest(Action<Response<OpenMonsterChestResponse>> openChestCallback)
        {
            BaseUserRequest request = new BaseUserRequest(_sessionToken);

            MetaServerCommunicator.OpenMonsterChest(request, (response) =>
            {
                openChestCallback.SafeInvoke(response);
                if (response.IsOk && response.ResponseData.IsOk)
                {
                    OpenedChest.SafeInvoke(response.ResponseData);
                }
            });
        }

        /// <summary>
        /// Sends the equipped abilities of one unit type to the server. No callback is given, so
        /// the result is not observed here. Each ability becomes an Equipment named by its enum
        /// name, with its array position as the slot. For example, abilities [X, Y] become ("X", 0)
        /// and ("Y", 1).
        /// </summary>
        public static void UpdateEquippedItemsForUnitType(UnitType unitType)
        {
            UnitEquippedItems equippedItems = PlayerMetaStateClientManager.ClientInstance.GetEquippedItems(unitType);
            if (equippedItems == null)
            {
                // This happens on the first try for monsters.
                return;
            }

            Equipment[] equipments = new Equipment[equippedItems.Abilities.Length];
            for (int index = 0; index < equippedItems.Abilities.Length; index++)
            {
                AbilityType abilityType = equippedItems.Abilities[index];
                equipments[index] = new Equipment(abilityType.ToString(), index);
            }

            var request = new SetEquippedItemsRequest(_sessionToken)
            {
                UnitType = unitType,
                Equipments = equipments
            };

            MetaServerCommunicator.SetEquippedItems(request, null);
        }

        /// <summary>
        /// The item id is sent as the enum name of the AbilityType.
        /// </summary>
        public static void UpgradeItem(AbilityType itemId, Action<Response<UpgradeItemResponse>> callback)
        {
            var request = new UpgradeItemRequest(_sessionToken)
            {
                ItemId = itemId.ToString()
            };

            MetaServerCommunicator.UpgradeItem(request, (response) =>
            {
                // Client state is updated before the caller's callback, so the callback already
                // sees the upgraded data.
                HandleUpgradeItemResponse(response);
                callback.SafeInvoke(response);
            });
        }

        private static void HandleUpgradeItemResponse(Response<UpgradeItemResponse> response)
        {
            // Either kind of failure leaves the client state as it was.
            if (!response.IsOk || !response.ResponseData.IsOk)
            {
                return;
            }

            // The player data is applied first, then the upgrade-specific changes.
            PlayerMetaStateClientManager.ClientInstance.UpdatePlayerData(response.ResponseData.PlayerData);
            PlayerMetaStateClientManager.ClientInstance.UpdateByUpgradeMessage(response.ResponseData);
        }

        public static void UpdateDeviceToken(string deviceToken, Action<Response<BaseResponse>> callback = null)
        {
            var request = new UpdateDeviceTokenRequest(_sessionToken)
            {
                DeviceToken = deviceToken,
                Platform = _platform,
            };

            MetaServerCommunicator.UpdateDeviceToken(request, callback);
        }

        /// <summary>
        /// The ignore flag comes from the caller here. JoinFriendSession instead derives it from
        /// configuration.
        /// </summary>
        public static void GetGameServerToConnect(bool ignoreGamelift, Action<Response<MatchmakingResponse>> callback)
        {
            IsConnectingToGameServer = true;

            var request = new GetGameServerToConnectRequest(_sessionToken)
            {
                IgnoreGl = ignoreGamelift,
                Version = StaticConfigurationManager.SharedConfiguration.GameVersion.ToString(),
            };

            MetaServerCommunicator.GetGameServerToConnect(request, (response) =>
                    {
                        callback.SafeInvoke(response);
                        // Reset only after the caller's callback returns, so the flag still reads
                        // true while that callback runs.
                        IsConnectingToGameServer = false;
                    });
        }

        /// <summary>
        /// Opens a store transaction on the server for an internal product code, tagged with the
        /// platform saved at login.
        /// </summary>
        public static void StartTransaction(string internalCode, Action<Response<StartTransactionResponse>> callback)
        {
            var request = new StartTransactionRequest(_sessionToken)
            {
                InternalCode = internalCode,
                Platform = _platform
            };

            MetaServerCommunicator.StartTransaction(request, callback);
        }

        /// <summary>
        /// The server-side transaction id comes from the product's ExtraInfo. The receipt data and
        /// signature are passed along unchanged for the server to process.
        /// </summary>
        public static void ProcessTransaction(TransactionProduct product, Action<Response<ProcessTransactionResponse>> callback)
        {
            var request = new ProcessTransactionRequest(_sessionToken)
            {
                TransactionId = product.ExtraInfo,
                ReceiptData = product.ReceiptData,
                ReceiptSignature = product.ReceiptSignature,
                Platform = _platform,
            };

            MetaServerCommunicator.ProcessTranscation(request, callback);
        }

        /// <summary>
        /// Cancels by the same ExtraInfo transaction id that ProcessTransaction sends.
        /// </summary>
        public static void CancelTransaction(TransactionProduct product, Action<Response<BaseResponse>> callback)
        {
            var request = new CancelTransactionRequest(_sessionToken)
            {
                TransactionId = product.ExtraInfo
            };

            MetaServerCommunicator.CancelTransaction(request, callback);
        }

        /// <summary>
        /// PurchasedInnerPackage is raised after every response, with no IsOk check. Subscribers
        /// get ResponseData even when the purchase failed, so they must check it themselves.
        /// </summary>
        public static void BuyInnerPackage(InternalStorePackageData internalStorePackageData, Action<Response<BuyInnerPackageResponse>> callback)
        {
            BuyInnerPackageRequest request = new BuyInnerPackageRequest(_sessionToken)
            {
                PackageId = internalStorePackageData.Id,
            };

            MetaServerCommunicator.BuyInnerPackage(request, (response) =>
            {
                callback.SafeInvoke(response);
                PurchasedInnerPackage.SafeInvoke(internalStorePackageData, response.ResponseData);
            });
        }

        /// <summary>
        /// Sends the same request type as BuyInnerPackage to a different endpoint, and raises the
        /// same event with the same lack of a success check.
        /// </summary>
        public static void BuySpecialOfferPackage(InternalStorePackageData internalStorePackageData, Action<Response<BuyInnerPackageResponse>> callback)
        {
            BuyInnerPackageRequest request = new BuyInnerPackageRequest(_sessionToken)
            {
                PackageId = internalStorePackageData.Id,
            };

            MetaServerCommunicator.BuySpecialOfferPackage(request, (response) =>
            {
                callback.SafeInvoke(response);
                PurchasedInnerPackage.SafeInvoke(internalStorePackageData, response.ResponseData);
            });
        }

        public static void ReprocessSpecialOffersStore(Action<Response<ReprocessSpecialOffersStoreResponse>> callback)
        {
            MetaServerCommunicator.ReprocessSpecialOfferStore(new BaseUserRequest(_sessionToken), callback);
        }

        /// <summary>
        /// Refreshed chest data is written to the client before the caller's callback runs.
        /// </summary>
        public static void ReprocessChests(Action<Response<ReprocessChestsResponse>> callback)
        {
            MetaServerCommunicator.ReprocessChests(new BaseUserRequest(_sessionToken), (response) =>
            {
                HandleReprocessChestsResponse(response);
                callback.SafeInvoke(response);
            });
        }

        /// <summary>
        /// Either phase may be null. The nullable values are put into the request as they are, next
        /// to the current game version.
        /// </summary>
        public static void UpdateTutorialPhase(int? lobbyTutorialPhase, int? gameTutorialPhase, Action<Response<UpdateTutorialPhaseResponse>> callback)
        {
            var request = new UpdateTutorialPhaseRequest(_sessionToken)
            {
                GamePhase = gameTutorialPhase,
                LobbyPhase = lobbyTutorialPhase,
                GameVersion = StaticConfigurationManager.SharedConfiguration.GameVersion
            };

            MetaServerCommunicator.UpdateTutorialPhase(request, callback);
        }

        /// <summary>
        /// On full success, the free, monster, crown and indexed chests are replaced through one
        /// static PlayerMetaStateClientManager call, in that argument order.
        /// </summary>
        private static void HandleReprocessChestsResponse(Response<ReprocessChestsResponse> response)
        {
            if (!response.IsOk || !response.ResponseData.IsOk)
            {
                return;
            }

            PlayerMetaStateClientManager.UpdateChests(
                        response.ResponseData.FreeChest,
                        response.ResponseData.MonsterChest,
                        response.ResponseData.CrownChest,
                        response.ResponseData.Chests);
        }

        /// <summary>
        /// The GameLift ignore flag is the negation of the GameLiftEnabled setting: enabled sends
        /// false, disabled sends true.
        /// </summary>
        public static void JoinFriendSession(BaseFriendData baseFriendData, Action<Response<JoinFriendResponse>> callback)
        {
            JoinFriendRequest request = new JoinFriendRequest(_sessionToken, baseFriendData.PublicId, !StaticConfigurationManager.SharedConfiguration.GameLiftEnabled, StaticConfigurationManager.SharedConfiguration.GameVersion.ToString());

            MetaServerCommunicator.JoinFriendSession(request, response =>
            {
                // The friend and squad methods check only the transport status, not
                // ResponseData.IsOk as the chest methods do. Their events therefore also fire when
                // the server answers with a failure payload.
                if (response.IsOk)
                {
                    JoinFriendRequestResponse.SafeInvoke(baseFriendData, response.ResponseData);
                }

                callback.SafeInvoke(response);
            });
        }

        public static void InviteFriendToSquad(BaseFriendData baseFriendData, Action<Response<InviteFriendToSquadResponse>> callback)
        {
            var request = new BaseFriendInteractionRequest(_sessionToken, baseFriendData.PublicId);

            MetaServerCommunicator.InviteFriendToSquad(request, response =>
            {
                if (response.IsOk)
                {
                    InviteSquadRequestResponse.SafeInvoke(baseFriendData, response.ResponseData);
                }

                callback.SafeInvoke(response);
            });
        }

        /// <summary>
        /// Sends the player's answer to a friend request. The event reports the friend and the
        /// chosen action, not data from the server.
        /// </summary>
        public static void RespondToFriendRequest(BaseFriendData baseFriendData, FriendRequestActionType friendRequestActionType, Action<Response<RespondFriendRequestResponse>> callback)
        {
            var request = new RespondFriendRequestRequest(_sessionToken, baseFriendData.PublicId, friendRequestActionType);

            MetaServerCommunicator.RespondToFriendRequest(request, response =>
            {
                if (response.IsOk)
                {
                    RespondedToFriendRequest.SafeInvoke(baseFriendData, friendRequestActionType);
                }

                callback.SafeInvoke(response);
            });
        }

        /// <summary>
        /// The friend is named by a raw id string, not a BaseFriendData. That same id is what
        /// HandleSquadRequestInviteResponse reports.
        /// </summary>
        public static void HandleSquadRequest(string friendId, RealtimeSquadDataType realtimeSquadDataType, bool ignoreGamelift, Action<Response<JoinFriendResponse>> callback)
        {
            var request = new HandleSquadInviteRequest(_sessionToken, friendId, realtimeSquadDataType, ignoreGamelift, StaticConfigurationManager.SharedConfiguration.GameVersion.ToString());

            MetaServerCommunicator.HandleSquadRequest(request, response =>
            {
                if (response.IsOk)
                {
                    HandleSquadRequestInviteResponse.SafeInvoke(friendId, realtimeSquadDataType);
                }

                callback.SafeInvoke(response);
            });
        }

        /// <summary>
        /// Fetches the friend list for the current session. On transport success, GotFriends
        /// receives the data before the caller's callback runs.
        /// </summary>
        public static void GetFriends(Action<Response<GetFriendsDataResponse>> callback)
        {
            var request = new BaseUserRequest(_sessionToken);

            MetaServerCommunicator.GetFriends(request, response =>
            {
                if (response.IsOk)
                {
                    GotFriends.SafeInvoke(response.ResponseData);
                }

                callback.SafeInvoke(response);
            });
        }

        #region New Session Management
        /// <summary>
        /// Starts true so the first login request in a process is flagged as a new session.
        /// LoginInternal clears it after a successful login.
        /// </summary>
        private static bool _isNewSession = true;
        #endregion // New Session Management
    }
}
