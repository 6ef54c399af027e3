/*
 * Analytics event names as string constants, grouped by area. Most are capitalized words joined by
 * underscores. Some constants share one string, so events raised through either member are
 * recorded under the same name.
 */
using System;

namespace Assets.Scripts.Analytics
{
  public static class AnalyticsEventNames
  {
    // Gameplay
    public const String JOIN_ROUND = "Round_Join";
    public const String CHOOSE_UNIT = "Unit_Choose";
    /// <summary>
    /// The army exit and end events carry Unit_ in the string even though the member names say
    /// ARMY.
    /// </summary>
    public const String ARMY_EXIT_ROUND = "Unit_Round_Exit";
    public const String MONSTER_EXIT_ROUND = "Monster_Round_Exit";
    public const String ARMY_ROUND_END = "Unit_Round_End";
    public const String MONSTER_ROUND_END = "Monster_Round_End";
    public const String ROUND_START = "Round_Start";
    public const String UNIT_DIED = "Unit_Died";
    public const String MONSTER_DIED = "Monster_Died";
    public const String SERVER_ROUND_START = "Server_Round_Start";
    public const String SERVER_ROUND_END = "Server_Round_End";
    public const String ENTER_MOUNTABLE_UNIT = "Enter_Mountable_Unit";
    public const String EXIT_MOUNTABLE_UNIT = "Exit_Mountable_Unit";
    /// <summary>
    /// Unlike the round start and end strings above, these drop the Server part of the member name,
    /// so look them up by the string value.
    /// </summary>
    public const String SERVER_CAPTURE_GATE_ACTIVATION = "CaptureGate_Activation";
    public const String SERVER_CAPTURE_GATE_BROKEN = "CaptureGate_Broken";

    // Session
    public const String START_SESSION = "Session_Start";
    public const String END_SESSION = "Session_End";

    // Navigation events
    public const String STORE_OPENED = "Store_Open";
    public const String STORE_CLOSED = "Store_Close";
    public const String ARMORY_ENTER = "Armory_Enter";
    public const String ARMORY_EXIT = "Armory_Exit";
    public const String LOBBY_ENTER = "Lobby_Enter";
    public const String LOBBY_EXIT = "Lobby_Exit";
    public const String POPUP_OPENED = "Popup_Open";
    public const String POPUP_CLOSED = "Popup_Close";
    public const String CHEST_OPENED = "Chest_Open";
    public const String CHEST_UNLOCK = "Chest_Unlock";
    public const String CHEST_RECEIVE = "Chest_Receive";

    // Reconnection
    public const String CONNECTION_ERROR = "Connection_Error";
    public const String RECONNECTION_SUCCESS = "Reconnection_Success";

    // Progression
    public const String ABILITY_UPRGADE = "Ability_Upgrade";

    // Payment
    public const String INAPP_PURCHASE = "InApp_Purchase";
    public const String STORE_ACQUIRE = "Store_Acquire";

    // Notifications
    public const String NOTIFICATION_CLICK = "Notification_Click";

    // Attribute events
    public const String PLAYER_ATTRIBUTION = "Player_Attribution";

    // Promotional popups
    public const String PROMO_POPUP_CLOSE = "Promo_Popup_Close";
    public const String PROMO_POPUP_OPEN = "Promo_Popup_Open";
    public const String PROMO_POPUP_FAIL = "Promo_Popup_Fail";

    // Preloader
    public const String PRELOADER_FLOW = "Preloader_Flow";
    public const String PRELOADER_EXIT = "Preloader_Exit";

    // Battle
    public const String BATTLE_CLICK = "Battle_Click";

    // Facebook
    public const String FacebookEventFirstLoad = "first_load";
    /// <summary>
    /// This group uses lowercase words, unlike the capitalized names elsewhere in this class.
    /// </summary>
    public const String FacebookEventIAP = "iap";
    public const String FacebookEventFinishedTutorial = "finished_tutorial";

    // Facebook connect click
    public const String FacebookConnectClick = "FB_Connect_Click";

    // Appsflyer
    public const String AppsflyerPlayerCreated = "Player_Created";
    /// <summary>
    /// Same string as TUTORIAL_END; changing one without the other splits them into two event
    /// names.
    /// </summary>
    public const String AppsflyerFinishedTutorial = "Tutorial_End";
    /// <summary>
    /// Same string as INAPP_PURCHASE.
    /// </summary>
    public const String AppsflyerIAP = "InApp_Purchase";
    /// <summary>
    /// Same string as CHEST_OPENED.
    /// </summary>
    public const String AppsflyerChestOpen = "Chest_Open";
    /// <summary>
    /// Same string as ABILITY_UPRGADE.
    /// </summary>
    public const String AppsflyerAbilityUpgrade = "Ability_Upgrade";

    // Tutorial
    public const String TUTORIAL_START = "Tutorial_Start";
    public const String TUTORIAL_END = "Tutorial_End";
    public const String TUTORIAL_PHASE_START = "Tutorial_Phase_Start";
    public const String TUTORIAL_PHASE_END = "Tutorial_Phase_End";
    public const String TUTORIAL_STEP = "Tutorial_Step";

    // Friends popups
    public const String FRIENDS_SCREEN_OPEN = "Friends_Screen_Open";
    public const String FRIENDS_SCREEN_CLOSE = "Friends_Screen_Close";

    public const String REMOVE_FRIEND_POPUP_OPEN = "Remove_Friend_Popup_Open";
    public const String REMOVE_FRIEND_POPUP_CLOSE = "Remove_Friend_Popup_Close";

    // Social actions
    public const String FRIEND_REQUEST = "Friend_Request";
    public const String JOIN_FRIEND_SUCCESS = " Join_Friend_Success";
    public const String JOIN_FRIEND_FAIL = "Join_Friend_Fail";
    public const String SQUAD_CLICK = "Squad_Click";
    public const String SQUAD_REQUEST = "Squad_Request";
    public const String SQUAD_REQUEST_HANDLE = "Squad_Request_Handle";
    public const String SQUAD_SUCCESS = "Squad_Success";
    public const String SQUAD_FAIL = "Squad_Fail";
    public const String SHARE_CLICK = "Share_Click";
  }
}
