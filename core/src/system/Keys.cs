namespace core.system
{
    /// <summary>
    /// Fixed keys and ids of the program. Each is read and written by the same code (trace log, licence file,
    /// licence file name, single-instance mutex), so a value only has to stay the same from one start to the next.
    /// </summary>
    public static class Keys
    {
        public const string TraceLogKey = "f95c6c64-2655-443b-a164-2f6c3d0a46c8";
        public const string EncryptionKey = "108ad2cc-0d6c-414c-95af-97cdf6c9b872";
        public const string SerializationFileGuid = "376fecd8-ca10-4f82-8580-4d389178a825";
        public const string SingleInstanceKey = "c8dbda8e-37c2-48d4-89fa-1564359e7edc";
    }
}
