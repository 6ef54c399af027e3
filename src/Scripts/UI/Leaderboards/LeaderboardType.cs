namespace Cobra.Scripts.UI.Leaderboards
{
  public enum LeaderboardType
  {
    Local
  }
}
