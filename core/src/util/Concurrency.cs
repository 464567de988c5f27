namespace core.util
{
    public static class Concurrency
    {
        /// <summary>A new object to lock on.</summary>
        public static object newLock()
        {
            return new object();
        }
    }
}
