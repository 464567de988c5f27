/*
 * A WPF user control shows text in a label and swaps it for a text box while the user edits it.
 * The text box holds the real content, and the label mirrors it or shows a placeholder when the
 * content is blank. Editing starts in switchToRenaming, which saves a backup of the text and shows
 * the text box. Enter or losing focus commits the edit through acceptChange, and Escape restores
 * the backup through cancelChange. Two events tell listeners when edit mode changes and when new
 * content is committed.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Cursors = System.Windows.Input.Cursors;
using HorizontalAlignment = System.Windows.HorizontalAlignment;

namespace cydetra.gui.controls
{
    /// <summary>
    /// Interaktionslogik für EditableLabel.xaml
    /// </summary>
    public partial class EditableLabel : UserControl
    {
        /// <summary>
        /// Holds the text box content from when editing began; cancelChange restores it and
        /// acceptChange compares against it.
        /// </summary>
        private string _backupContent;
        private string _blankContent = "[empty]";
        /// <summary>
        /// When false, double-click and the edit menu item do nothing, but switchToRenaming can
        /// still be called directly.
        /// </summary>
        public bool enableInteraction = true;
        /// <summary>
        /// Text placed before the shown text in the label's tooltip; postfixTooltipContent follows
        /// it.
        /// </summary>
        public string prefixTooltipContent;
        public string postfixTooltipContent;

        public EditableLabel()
        {
            InitializeComponent();

            this.TextCursor = Cursors.IBeam;
        }

        public string EditableContent
        {
            get => editableTextBox.Text;
            set
            {
                editableTextBox.Text = value;

                // Blank or whitespace content stays raw in the text box while the label shows the
                // placeholder; e.g. "  " with prefix "Name: " gives label "[empty]" and tooltip
                // "Name: [empty]". The tooltip is built only here, so later prefix or postfix
                // changes appear on the next set.
                if (String.IsNullOrWhiteSpace(value))
                {
                    editableLabel.Text = _blankContent;
                    editableLabel.ToolTip = prefixTooltipContent + _blankContent + postfixTooltipContent;
                }
                else
                {
                    editableLabel.Text = value;
                    editableLabel.ToolTip = prefixTooltipContent + value + postfixTooltipContent;
                }
            }
        }

        public string BlankContent
        {
            get => _blankContent;
            set
            {
                _blankContent = value;

                // Only the label text follows the new placeholder; the tooltip keeps the old one
                // until EditableContent is set again.
                if (String.IsNullOrWhiteSpace(editableTextBox.Text))
                {
                    editableLabel.Text = value;
                }
            }
        }

        public double EditableFontSize
        {
            get => editableLabel.FontSize;
            set
            {
                editableLabel.FontSize = value;
                editableTextBox.FontSize = value;
            }
        }

        public HorizontalAlignment EditableHorizontalAlignment
        {
            get => editableLabel.HorizontalAlignment;
            set
            {
                editableLabel.HorizontalAlignment = value;
                editableTextBox.HorizontalAlignment = value;
                editableTextBox.HorizontalContentAlignment = value;
            }
        }

        public Cursor TextCursor
        {
            get => editableTextBox.Cursor;
            set
            {
                editableTextBox.Cursor = value;
                editableLabel.Cursor = value;
            }
        }

        public event EventHandler<string>? ContentChanged;
        public event EventHandler<bool>? ContentEditStateChanged;

        public void switchToRenaming()
        {
            ContentEditStateChanged?.Invoke(this, true);

            _backupContent = this.editableTextBox.Text;
            // Sizes the text box to the grid's current rendered width.
            this.editableTextBox.Width = this.grid.ActualWidth;

            this.editableLabel.Visibility = Visibility.Hidden;
            this.editableTextBox.Visibility = Visibility.Visible;

            // Selecting all the text lets the first keystroke replace it.
            this.editableTextBox.Select(0, this.editableTextBox.Text.Length);
            this.editableTextBox.Focus();
        }

        private void onRenameKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                this.acceptChange();
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                this.cancelChange();
                e.Handled = true;
            }
        }

        private void onMenuItemEditClicked(object sender, RoutedEventArgs e)
        {
            if (!this.enableInteraction)
            {
                return;
            }
            
            this.switchToRenaming();
            e.Handled = true;
        }

        private void onLabelMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (!this.enableInteraction)
            {
                return;
            }
            
            this.switchToRenaming();
            e.Handled = true;
        }

        /// <summary>
        /// Clicking away commits the edit rather than cancelling it.
        /// </summary>
        private void onTextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            this.acceptChange();
        }

        public void cancelChange()
        {
            // Setting through the property also resets the label and tooltip to the restored text.
            this.EditableContent = this._backupContent;

            this.editableLabel.Visibility = Visibility.Visible;
            this.editableTextBox.Visibility = Visibility.Hidden;

            ContentEditStateChanged?.Invoke(this, false);
        }

        public void acceptChange()
        {
            // Returns early when the text box is already hidden, so a lost-focus call after Enter
            // or Escape has closed editing does nothing.
            if (this.editableTextBox.Visibility != Visibility.Visible)
            {
                return;
            }

            this.editableLabel.Visibility = Visibility.Visible;
            this.editableTextBox.Visibility = Visibility.Hidden;

            // ContentChanged fires only on a real difference; e.g. backup "a" and typed "a" raise
            // only the edit-state event.
            if (this.editableTextBox.Text != this._backupContent)
            {
                EditableContent = editableTextBox.Text;
                ContentChanged?.Invoke(this, EditableContent);
            }

            ContentEditStateChanged?.Invoke(this, false);
        }
    }
}
