/*
 * Meta screens: store, monstery, lobby, armory, and leaderboard.
 */
namespace Assets.Scripts.UI.MetaTopBar
{
  public enum MetaScreenType
  {
    Store,
    Monstery,
    Lobby,
    Armory,
    LeaderBoard
  }
}
