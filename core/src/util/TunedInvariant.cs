using System;

namespace core.util
{
    public static class TunedInvariant
    {
        /// <summary>Culture-invariant string equality.</summary>
        public static bool equal(string a, string b)
        {
            return string.Equals(a, b, StringComparison.InvariantCulture);
        }
    }
}
