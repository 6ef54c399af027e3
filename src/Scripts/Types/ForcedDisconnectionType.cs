/*
 * Disconnection reasons. ShouldReconnect and Timeout are set at 100 and 101, apart from the block
 * of values 0 to 7.
 */
namespace Assets.Scripts.Types
{
  public enum ForcedDisconnectionType
  {
    ShouldReconnect = 100,
    Timeout = 101,

    General = 0,
    WrongCredentials = 1,
    Idle = 2,
    WrongVersion = 3,
    ConnectedFromAnotherDevice = 4,
    NormalDisconnection = 5,
    NoInputReceived = 6,
    BadInputReceived = 7
  }
}
