/*
 * Looks up UI texts by their English wording in the Strings resources for the current thread's UI
 * culture, and switches that culture at runtime. One shared instance is the binding source.
 * Changing currentCulture raises PropertyChanged, so every bound indexer reads its text again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Resources;
using System.Threading;

namespace cydetra.localization
{
    public class TranslationSource : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public static TranslationSource instance { get; } = new TranslationSource();

        public string this[string key]
        {
            get
            {
                try
                {
                    // Resource names hold a backslash followed by n instead of a newline, so a key
                    // "A\nB" is looked up as "A\\nB", and each "\\n" in the found text is turned
                    // back into a real newline.
                    string unescapedKey = key.Replace("\n", "\\n");
                    string translation = (resourceManager.GetString(unescapedKey, currentCulture) ?? getErrorFormat(key)).Replace("\\n", "\n");
                    // A missing or blank translation falls back to the key itself, so the English
                    // text shows when a language lacks an entry.
                    return !String.IsNullOrWhiteSpace(translation) ? translation : getDefaultString(key);
                }
                catch (Exception)
                {
                    // A null key makes Replace throw and ends here, returning null.
                    return getErrorFormat(key);
                }
            }
        }

        public string getDefaultString(string key)
        {
            return key;
        }

        public String getErrorFormat(String key)
        {
            return key;
        }

        public CultureInfo currentCulture
        {
            get
            {
                return Thread.CurrentThread.CurrentUICulture;
            }

            set
            {
                var prevCulture = Thread.CurrentThread.CurrentUICulture;
                try
                {
                    if (value != prevCulture)
                    {
                        Thread.CurrentThread.CurrentCulture = value;
                        Thread.CurrentThread.CurrentUICulture = value;

                        // An empty property name tells WPF that all properties changed, including
                        // every indexer key.
                        if (this.PropertyChanged != null)
                            this.PropertyChanged(this, new PropertyChangedEventArgs(string.Empty));
                    }
                }
                catch (Exception)
                {
                    // Setting a null culture throws, so both thread cultures are put back.
                    Thread.CurrentThread.CurrentCulture = prevCulture;
                    Thread.CurrentThread.CurrentUICulture = prevCulture;
                }
            }
        }

        public CultureInfo DefaultCulture
        {
            get
            {
                return CultureInfo.DefaultThreadCurrentUICulture;
            }

            set
            {
                CultureInfo.DefaultThreadCurrentCulture = value;
                CultureInfo.DefaultThreadCurrentUICulture = value;
            }
        }

        public readonly ResourceManager resourceManager = Properties.Strings.ResourceManager;

        public static readonly IReadOnlyList<CultureInfo> availableLanguages = new List<CultureInfo>() {
            core.settings.Default.UICulture,
            CultureInfo.GetCultureInfo("de-DE"),
            CultureInfo.GetCultureInfo("zh-CN")
        };
    }
}
