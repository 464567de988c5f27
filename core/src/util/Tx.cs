using System;

namespace core.util
{
    /// <summary>
    /// The core's name for the GUI's translation source (cydetra.localization.Tr.t). Core cannot reference
    /// the GUI, so the GUI hands its source over at start (setSource); until then each key stands for itself.
    /// </summary>
    public static class Tx
    {
        public static Translation t { get; } = new Translation();

        public static void setSource(Func<string, string> source)
        {
            t.source = source;
        }

        public class Translation
        {
            internal Func<string, string> source;

            public string this[string key]
            {
                get
                {
                    Func<string, string> current = source;
                    return current != null ? current(key) : key;
                }
            }
        }
    }
}
