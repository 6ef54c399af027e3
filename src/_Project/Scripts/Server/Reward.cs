namespace Assets.Scripts.Server
{
  // A reward a player picked up during a round (sent to its client).
  public class Reward
  {
    public float HardCurrency;
    public float SoftCurrency;
  }
}
