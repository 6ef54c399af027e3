/*
 * A function that takes any number of floats and returns an array of floats.
 */
namespace Assets.Scripts.Utils
{
  public delegate float[] MultiResultDelegate(params float[] aParams);
}
