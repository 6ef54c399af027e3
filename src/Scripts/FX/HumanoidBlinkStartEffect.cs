/*
 * Declares an empty BaseEffect subclass, so all of its behavior comes from BaseEffect.
 */
using Assets.Scripts.FX;

namespace Cobra.Scripts.FX
{
    public class HumanoidBlinkStartEffect : BaseEffect
    {
    }
}
