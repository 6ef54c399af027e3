/*
 * Score screen stages: leaderboards and rewards, each with its own hold state.
 */
namespace Assets.Scripts.UI.RoundEnd.New
{
  public enum ScoreScreenState
  {
    None,
    Leaderboards,
    LeaderboardsHold,
    Rewards,
    RewardsHold
  }
}
