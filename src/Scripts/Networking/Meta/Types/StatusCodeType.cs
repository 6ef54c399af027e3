/*
 * Result codes a server response can carry. Ok is 0 and the rest count up by declaration order, so
 * inserting a member shifts the value of every member after it.
 */
using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Types
{
  [Skip]
  public enum StatusCodeType
  {
    Ok,
    InvalidGameVersion,
    InvalidName,
    AlreadyHasName,
    InvalidInstanceId,
    InvalidUuid,
    InvalidAccessToken,
    MissingName,
    InvalidSession,
    PlayerNotFound,
    InsufficientAmountForLevelUp,
    InsufficientCashForLevelUp,
    ArmyItemNotFound,
    CannotLevelUp,
    InvalidChest,
    InvalidQuest,
    InsufficientGemsForQuestRefresh,
    InvalidQuestProgressData,
    NoFreeChests,
    InvalidUnitType,
    InvalidEquippenmtItem,
    IapFailed,
    GameLiftPlayerAlreadyActive,
    GameLiftUnableToCreatePlayerSession,
    GameLiftServiceUnavailable,
    GameLiftSessionNotFound,
    GameLiftInvalidSessionData,
    InsufficientResources,
    InsufficientCrownPoints,
    ChestTimeNotElapsed,
    FriendIsOffline,
    FriendInLobby,
    GameSessionFull,
    FriendInSquad,
    FriendCanceled,
    SquadInvitationTimeout,
    FacebookAuthError,
    FriendGameVersionOld,
    /// <summary>
    /// SelfGameVersionOld is the last implicit value, 38. GeneralError is fixed at 999 and keeps
    /// that value whatever is added above it.
    /// </summary>
    SelfGameVersionOld,

    //Error codes
    GeneralError = 999,
  }
}
