/*
 * Holds server request routes as string constants. Each is a path with no leading slash that
 * begins with its own version segment, such as v1 or v2. Because they are const, each value is
 * copied into the code that uses it when that code is compiled.
 */
namespace Assets.Scripts.Networking.Meta.Consts
{
  public static class ApiEndpoints
  {
    //2.0 Functions
    public const string ServerStarted = "v1/server_start";

    /// <summary>
    /// The version is written into each route, so Login sits on v2 while InternalLogin stays on v1,
    /// and moving one endpoint to a new version means editing only its string.
    /// </summary>
    public const string Login = "v2/login";
    public const string InternalLogin = "v1/internal_login";

    public const string UpdateLootGoblinState = "v1/update_lg";
    public const string RoundStarted = "v1/round_start";
    public const string RoundOver = "v1/round_end";

    public const string SetName = "v1/set_name";
    /// <summary>
    /// Route text doesn't always echo the member name: OpenArmyChestWithGems goes to
    /// force_claim_chest and UnlockArmyChest to open_chest. Search by member name rather than by
    /// path text.
    /// </summary>
    public const string OpenArmyChestWithGems = "v1/force_claim_chest";
    public const string UnlockArmyChest = "v1/open_chest";
    public const string OpenChest = "v1/claim_chest";
    /// <summary>
    /// This loot goblin claim is the only chest route in this class on v2.
    /// </summary>
    public const string OpenLootGoblinChest = "v2/claim_lg_chest";
    public const string UpgradeItem = "v1/upgrade_item";
    public const string Matchmake = "v1/matchmake";
    public const string SetEquippedItems = "v1/set_equipped_items";
    public const string OpenFreeChest = "v1/claim_free_chest";
    public const string OpenCrownChest = "v1/claim_crown_chest";
    public const string OpenMonsterChest = "v1/claim_monster_chest";
    public const string ReprocessChests = "v1/reprocess_chests";

    //Store
    public const string StartTransaction = "v1/start_transaction";
    public const string ProcessTransaction = "v1/process_transaction";
    public const string CancelTransaction = "v1/cancel_transaction";
    public const string BuyInnerPackage = "v1/buy_inner_package";
    public const string BuySpecialOfferPackage = "v1/buy_special_offer_package";
    public const string ReprocessSpecialOffersStore = "v1/reprocess_special_offer_packages";

    //Leaderboard
    public const string GetGlobalLeaderboards = "v1/get_global_leaderboard";

    public const string PlayerLeave = "v1/player_leave";
    public const string GameSessionTerminated = "v1/game_session_terminate";

    //Friends
    public const string JoinFriendSession = "v1/join_to_friend";
    public const string InviteFriendToSquad = "v1/squad_invite";
    public const string RespondFriendRequest = "v1/friend_request_message";
    public const string GetFriends = "v1/get_friends";
    public const string HandleSquadRequest = "v1/squad_message";

    //Tutorial
    public const string UpdateTutorialPhase = "v1/update_tutorial_phase";

    //Debug
    public const string GetChestDetails = "v1/get_chest_details";

    //Notifications
    public const string UpdateDeviceToken = "v2/update_device_token";
  }
}
