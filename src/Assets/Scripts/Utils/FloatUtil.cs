using System;

namespace Assets.Scripts.Utils
{
    // Float arithmetic on ability timings without binary rounding noise: the operands are taken at float precision
    // (as decimals), so e.g. 0.3 - 0.1 gives 0.2 rather than 0.19999999.
    public static class FloatUtil
    {
        public static float SafeFloatSubtraction(float minuend, float subtrahend)
        {
            return (float)((decimal)minuend - (decimal)subtrahend);
        }

        // 0 when dividing by 0.
        public static float SafeFloatDivision(float dividend, float divisor)
        {
            if (divisor == 0f)
            {
                return 0f;
            }

            return (float)((decimal)dividend / (decimal)divisor);
        }
    }
}
