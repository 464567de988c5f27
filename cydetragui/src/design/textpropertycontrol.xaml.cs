/*
 * Toolbar control that edits the character formatting of the current selection in a given
 * RichTextBox. The constructor reads the selection's italic, bold, underline, font size and font
 * family and shows them in the toggle buttons and combo boxes. Mixed formatting shows as an empty
 * or indeterminate state. After that, each button click or combo change writes one formatting
 * property back to the selection. The same RichTextBox reference is shared by all the handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace cydetra.gui.design
{
    /// <summary>
    /// Interaction logic for TextPropertyControl.xaml
    /// </summary>
    public partial class TextPropertyControl : UserControl
    {
        /// <summary>
        /// Editor whose selection is both read when the control is built and changed by every
        /// handler.
        /// </summary>
        private RichTextBox _richTextBox;

        public TextPropertyControl(RichTextBox richTextBox)
        {
            InitializeComponent();

            // Font families are listed in alphabetical order of their Source name.
            comboFontFamily.ItemsSource = Fonts.SystemFontFamilies.OrderBy(f => f.Source);
            comboFontSize.ItemsSource = new List<double>() { 12, 14, 16, 18, 20, 22, 24, 26, 28, 36, 48, 72 };

            _richTextBox = richTextBox;

            // Each helper returns null when the selection mixes values, and a null IsChecked shows
            // the toggle as indeterminate.
            buttonItalic.IsChecked = IsItalic(_richTextBox.Selection);
            buttonBold.IsChecked = IsBold(_richTextBox.Selection);
            buttonUnderline.IsChecked = IsUnderlined(_richTextBox.Selection);

            // The handlers are detached while the combos are filled from the selection. Otherwise
            // setting SelectedValue would fire SelectionChanged and apply that value back to the
            // whole selection.
            comboFontSize.SelectionChanged -= comboFontSize_SelectionChanged;
            comboFontFamily.SelectionChanged -= comboFontFamily_SelectionChanged;

            double? fontSize = GetFontSize(_richTextBox.Selection);
            // If the selection spans 12 and 16 point text, GetFontSize gives null and the size
            // combo shows no selection.
            comboFontSize.SelectedValue = fontSize;

            FontFamily fontFamily = GetFontFamily(_richTextBox.Selection);
            comboFontFamily.SelectedValue = fontFamily;

            comboFontSize.SelectionChanged += comboFontSize_SelectionChanged;
            comboFontFamily.SelectionChanged += comboFontFamily_SelectionChanged;
        }

        /// <summary>
        /// GetPropertyValue returns UnsetValue when the range holds more than one value for the
        /// property; that case is reported as null rather than false.
        /// </summary>
        private bool? IsItalic(TextRange range)
        {
            if (range.GetPropertyValue(FontStyleProperty) == DependencyProperty.UnsetValue)
                return null;

            return (FontStyle)range.GetPropertyValue(FontStyleProperty) == FontStyles.Italic;
        }

        private bool? IsBold(TextRange range)
        {
            if (range.GetPropertyValue(FontWeightProperty) == DependencyProperty.UnsetValue)
                return null;

            return (FontWeight)range.GetPropertyValue(FontWeightProperty) == FontWeights.Bold;
        }

        /// <summary>
        /// Unlike the other readers, this one never returns null: a selection is underlined only if
        /// its decoration collection contains an Underline entry.
        /// </summary>
        private bool? IsUnderlined(TextRange range)
        {
            var textDecoration = range.GetPropertyValue(Paragraph.TextDecorationsProperty) as TextDecorationCollection;

            if (textDecoration == DependencyProperty.UnsetValue)
                return false;

            if (textDecoration != null)
                foreach (var item in textDecoration)
                {
                    if (item.Location == TextDecorationLocation.Underline)
                        return true;
                }

            return false;
        }

        private double? GetFontSize(TextRange range)
        {
            if (range.GetPropertyValue(FontSizeProperty) == DependencyProperty.UnsetValue)
                return null;

            return Convert.ToDouble(range.GetPropertyValue(FontSizeProperty));
        }

        private FontFamily GetFontFamily(TextRange range)
        {
            if (range.GetPropertyValue(FontFamilyProperty) == DependencyProperty.UnsetValue)
                return null;

            return (FontFamily)range.GetPropertyValue(FontFamilyProperty);
        }

        /// <summary>
        /// Space is rejected here separately from the digit filter in PreviewTextInput.
        /// </summary>
        private void PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
                e.Handled = true;
        }

        private void PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Only digits get through: typing "7" matches and is accepted, while "a" or "." fails
            // the pattern and is marked handled, so it is dropped.
            Regex regex = new Regex(@"^[0-9]*$");
            e.Handled = !regex.IsMatch(e.Text);
        }

        private void comboFontFamily_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // A null SelectedItem, such as after the list is cleared, leaves the selection
                // unchanged.
                if (comboFontFamily.SelectedItem != null)
                    _richTextBox.Selection.ApplyPropertyValue(TextElement.FontFamilyProperty, comboFontFamily.SelectedItem);
            }
            catch (Exception ex) { }
        }

        private void comboFontSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (comboFontSize.SelectedItem != null)
                {
                    // Items in the size list are boxed doubles, so the conversion only unboxes
                    // them.
                    double fontSize = Convert.ToDouble(comboFontSize.SelectedItem);
                    _richTextBox.Selection.ApplyPropertyValue(TextElement.FontSizeProperty, fontSize);
                }
            }
            catch (Exception ex) { }
        }

        private void buttonBold_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A null IsChecked means an indeterminate state, and no weight is applied.
                if (buttonBold.IsChecked.HasValue)
                    if (buttonBold.IsChecked.Value)
                        _richTextBox.Selection.ApplyPropertyValue(TextElement.FontWeightProperty, FontWeights.Bold);
                    else
                        _richTextBox.Selection.ApplyPropertyValue(TextElement.FontWeightProperty, FontWeights.Normal);
            }
            catch (Exception ex) { }
        }

        private void buttonItalic_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (buttonItalic.IsChecked.HasValue)
                    if (buttonItalic.IsChecked.Value)
                        _richTextBox.Selection.ApplyPropertyValue(TextElement.FontStyleProperty, FontStyles.Italic);
                    else
                        _richTextBox.Selection.ApplyPropertyValue(TextElement.FontStyleProperty, FontStyles.Normal);
            }
            catch (Exception ex) { }
        }

        private void buttonUnderline_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (buttonUnderline.IsChecked.HasValue)
                    if (buttonUnderline.IsChecked.Value)
                    {
                        // A selection without a single decoration collection yields a new empty
                        // one. The copy is made so that Add works on a modifiable collection
                        // rather than on the one read from the selection.
                        var textDecorations = _richTextBox.Selection.GetPropertyValue(Inline.TextDecorationsProperty) as TextDecorationCollection ?? new TextDecorationCollection();
                        if (textDecorations != null)
                        {
                            textDecorations = new TextDecorationCollection(textDecorations);
                            textDecorations.Add(TextDecorations.Underline);
                            _richTextBox.Selection.ApplyPropertyValue(Inline.TextDecorationsProperty, textDecorations);
                        }
                    }
                    else
                    {
                        var textDecorations = _richTextBox.Selection.GetPropertyValue(Inline.TextDecorationsProperty) as TextDecorationCollection ?? new TextDecorationCollection();
                        if (textDecorations != null)
                        {
                            // Clearing the copy applies an empty collection, which removes every
                            // decoration on the selection and not only the underline.
                            var collection = new TextDecorationCollection(textDecorations);
                            collection.Clear();
                            _richTextBox.Selection.ApplyPropertyValue(Inline.TextDecorationsProperty, collection);
                        }
                    }
            }
            catch (Exception ex) { }
        }
    }
}
