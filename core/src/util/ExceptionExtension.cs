using System;

namespace core.util
{
    public static class ExceptionExtension
    {
        /// <summary>The exception's message, for the user.</summary>
        public static string ToUserString(this Exception e)
        {
            return e.Message;
        }

        /// <summary>The message followed by the exception.</summary>
        public static string post(this string message, Exception e)
        {
            return string.Concat(message, ": ", e.ToString());
        }
    }
}
