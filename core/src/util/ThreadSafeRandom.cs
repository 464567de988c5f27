using System;

namespace core.util
{
    /// <summary>A Random that any thread may use.</summary>
    public static class ThreadSafeRandom
    {
        public static Random instance => Random.Shared;
    }
}
