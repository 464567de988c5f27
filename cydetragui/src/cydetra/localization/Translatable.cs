/*
 * Holds one key and its format arguments and exposes the formatted text as translation. It
 * announces a new value whenever the shared source switches language.
 */
using System.ComponentModel;

namespace cydetra.localization
{
    public class Translatable : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private string _keyString;
        private object[] _args;

        public Translatable(string keyString, params object[] formatArgs)
        {
            _keyString = keyString;
            _args = formatArgs;
            PropertyChangedEventManager.AddHandler(TranslationSource.instance, onLanguageChanged, string.Empty);
        }

        private void onLanguageChanged(object sender, PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("translation"));
        }

        public string translation
        {
            get
            {
                string uiString = TranslationSource.instance[_keyString];
                // For the key "Recording stored: {0}" with argument "r1", the English text becomes
                // "Recording stored: r1". A params call with no arguments gives an empty array,
                // not null, so Format still runs.
                return (_args == null) ? uiString : string.Format(uiString, _args);
            }
        }
    }
}
