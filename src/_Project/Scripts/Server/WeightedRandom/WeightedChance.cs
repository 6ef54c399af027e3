namespace Assets.Scripts.Server.WeightedRandom
{
  // A value and how likely it is to be drawn against the others of a WeightedChanceGenerator.
  public class WeightedChance<T>
  {
    public WeightedChance(float weight, T value)
    {
      Weight = weight;
      Value = value;
    }

    public float Weight { get; private set; }

    public T Value { get; private set; }
  }
}
