/*
 * A function that takes any number of floats and returns one float.
 */
namespace Assets.Scripts.Utils
{
  public delegate float ExpressionDelegate(params float[] aParams);
}
