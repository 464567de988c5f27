using System;

namespace core.project
{
    /// <summary>An experiment file is missing or cannot be read (Serializer.loadExperiments).</summary>
    public class file_deserialization_error_assert : Exception
    {
        public file_deserialization_error_assert(string message) : base(message) { }
    }

    /// <summary>An experiment file names a schema revision no deserializer exists for.</summary>
    public class SerializeDeserializeFileNameMismatchException : Exception
    {
    }

    /// <summary>The data contradicts what the code expects of it (internal-consistency error).</summary>
    public class LogicException : Exception
    {
        public LogicException(string message) : base(message) { }
    }
}
