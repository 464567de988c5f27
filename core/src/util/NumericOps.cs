using System;

namespace core.util
{
    public static class NumericOps
    {
        /// <summary>Random integer in [min, maxExclusive).</summary>
        public static int RangeRandom(Random random, int min, int maxExclusive)
        {
            return random.Next(min, maxExclusive);
        }
    }
}
