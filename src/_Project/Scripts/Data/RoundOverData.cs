/*
 * Round results in one value: top monster and army scores, local data and rank, rewards, damage
 * totals and timings.
 */
using Assets.Scripts.Server;

namespace Assets.Scripts.Data
{
  /// <summary>
  /// As a struct, copies share the same arrays, so editing an array through one copy shows in every
  /// copy.
  /// </summary>
  public struct RoundOverData
  {
    public PlayerScoreData[] TopMonstersData;
    public string[] TopMonsterPlayerIds;
    public PlayerScoreData[] TopArmyData;
    public PlayerScoreData LocalData;
    public float TimeToNextRound;
    public int LocalPlayerRankPosition;
    public bool DidMonstersWin;
    public Reward GainedRewards;
    public float DelayScoreScreen;
    public bool DidMyTeamWin;
    public int TotalDamage;
    public int TotalDamageAbsorbed;
    public int TotalFreezeAndStunInSeconds;
    public float RelativeTime;
    public int AverageArmyClass;
    public int AverageMonsterClass;
    public int ActualRoundTime;
  }
}
