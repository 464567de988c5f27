namespace core.util
{
    /// <summary>
    /// Tokens of the key and timeout condition strings (ParseUtil). The timeout token is the unit that
    /// MultiSelectionBox writes after a time; the command token is a hidden resource and stands here as a
    /// placeholder naming its id.
    /// </summary>
    public static class Prompts
    {
        public static string getTimeoutToken()
        {
            return "ms";
        }

        public static string getCommandToken()
        {
            return "[hidden core.util.Prompts.getCommandToken]";
        }
    }
}
