/*
 * General settings panel: the user interface language, chosen among the available translations
 * and kept in the application settings, and the folder where the projects are stored, which can
 * be opened in the file explorer.
 */
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using core.project;
using core.settings;
using cydetra.localization;

namespace cydetra.gui.menu
{
    public partial class SettingsControl : UserControl
    {
        public SettingsControl()
        {
            InitializeComponent();
            languageBox.ItemsSource = TranslationSource.availableLanguages;
            languageBox.SelectedItem = TranslationSource.availableLanguages.FirstOrDefault(c => c.Name == GlobalSettings.appSettings.language);
            // Subscribed after the current language is shown, so only the user's choice is stored.
            languageBox.SelectionChanged += onLanguageSelectionChanged;
            storageLocationLabel.Content = Serializer.PROJECT_PATH;
        }

        private void onLanguageSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (languageBox.SelectedItem is CultureInfo culture)
            {
                // The settings are written at once; the shown texts follow the new language.
                GlobalSettings.appSettings.language = culture.Name;
                Tr.currentCultureCode = culture.Name;
            }
        }

        private void onOpenStorageLocationButtonClick(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo(Serializer.PROJECT_PATH) { UseShellExecute = true });
        }
    }
}
