/*
 * XAML binding whose path indexes the shared translation source by key, updating one-way.
 */
using System.Windows.Data;

namespace cydetra.localization
{
    public class TrExtension : Binding
    {
        public TrExtension(string name) : base("[" + name + "]")
        {
            Mode = BindingMode.OneWay;
            Source = TranslationSource.instance;
        }
    }
}
