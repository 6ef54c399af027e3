using Assets.Scripts.Units;

namespace Assets.Scripts.Data
{
  // One player's line on the round-over leaderboards (ScoreManager, RoundOverData, the score screen):
  // the unit played most, the round score and the player's name. A default value (no name) stands for "no data".
  public struct PlayerScoreData
  {
    public UnitType UnitType;
    public uint Score;
    public string Name;
    public uint DeathAmount;
    public int KillAmount;
    public int AssistAmount;

    public PlayerScoreData(UnitType unitType, uint score, string name, uint deathAmount, int killAmount, int assistAmount)
    {
      UnitType = unitType;
      Score = score;
      Name = name;
      DeathAmount = deathAmount;
      KillAmount = killAmount;
      AssistAmount = assistAmount;
    }

    public bool IsNull
    {
      get { return Name == null; }
    }
  }
}
