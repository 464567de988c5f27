/*
 * Helpers for code-behind around the shared translation source: read or set the culture by its
 * name, and bind a dependency property to a translated text that may be formatted.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace cydetra.localization
{
    public static class Tr
    {
        public static TranslationSource t { get { return TranslationSource.instance; } }

        public static string currentCultureCode
        {
            get
            {
                return TranslationSource.instance.currentCulture.Name;
            }

            set
            {
                // An unknown culture name throws inside GetCultureInfo, before the culture
                // changes.
                TranslationSource.instance.currentCulture = CultureInfo.GetCultureInfo(value);
            }
        }

        public static void bind(this DependencyObject dObject, DependencyProperty property, string keyString, params object[] formatArgs)
        {
            var binding = new Binding("translation")
            {
                Source = new Translatable(keyString, formatArgs),
                Mode = BindingMode.OneWay
            };
            // Any earlier binding on the property is removed first, so the new key replaces it.
            BindingOperations.ClearBinding(dObject, property);
            BindingOperations.SetBinding(dObject, property, binding);
        }
    }
}
