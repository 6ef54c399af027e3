using System.Collections.Generic;

namespace Assets.Scripts.Server.WeightedRandom
{
  // Draws values at random, each as likely as its weight (MonsterWeightedRandomSelectionManager picks the next
  // monsters by their mutation points).
  public class WeightedChanceGenerator<T>
  {
    private readonly List<WeightedChance<T>> _chances = new List<WeightedChance<T>>();

    public void AddChance(WeightedChance<T> chance)
    {
      if (chance != null && chance.Weight > 0f)
      {
        _chances.Add(chance);
      }
    }

    public void RemoveChance(T value)
    {
      _chances.RemoveAll(chance => EqualityComparer<T>.Default.Equals(chance.Value, value));
    }

    public int CountChances()
    {
      return _chances.Count;
    }

    // The default value when there is nothing to draw.
    public T GenerateWeightedResult()
    {
      var totalWeight = 0f;
      foreach (var chance in _chances)
      {
        totalWeight += chance.Weight;
      }

      if (_chances.Count == 0 || totalWeight <= 0f)
      {
        return default(T);
      }

      var roll = UnityEngine.Random.Range(0f, totalWeight);
      foreach (var chance in _chances)
      {
        if (roll < chance.Weight)
        {
          return chance.Value;
        }

        roll -= chance.Weight;
      }

      return _chances[_chances.Count - 1].Value;
    }
  }
}
