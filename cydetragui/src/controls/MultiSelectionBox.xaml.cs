/*
 * A WPF control that builds an ordered list of key and time entries, shown as removable
 * MultiSelectionBoxItem chips in WrapPanel and mirrored as strings in _selectedItems. Typing in
 * the combo box's text part calls showComboBoxEntries, which filters _items into drop-down
 * suggestions and skips anything already selected or held in _competitorItems. Enter, the
 * drop-down selection or addItem adds an entry, and every change that is not silent raises
 * SelectionChanged with the string list. PreviewKeyDown and KeyUp share the _autoAddedCtrl and
 * _autoAddedShift flags, so that a held modifier writes its prefix into the text only once.
 * ComboTextBox is set only when the template text box loads, and setSelectableItems must run
 * before the control's Loaded event for the first suggestion list to be filled.
 */
using core.util;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace cydetra.gui.controls
{
    /// <summary>
    /// Interaction logic for MultiSelectionBox.xaml
    /// </summary>
    public partial class MultiSelectionBox : UserControl
    {
        /// <summary>
        /// Set by the first Ctrl key-down that writes a Ctrl prefix. It stops repeated key-downs
        /// from writing it again and is cleared on key-up or once an entry is added.
        /// </summary>
        private bool _autoAddedCtrl;
        private bool _autoAddedShift;
        /// <summary>
        /// The text box inside the combo box template. It stays null until onComboTextBoxLoaded
        /// runs, and every ComboTextBox! use depends on that having happened.
        /// </summary>
        private TextBox? ComboTextBox;

        /// <summary>
        /// Handlers get the control's own list, not a copy, so a handler that keeps it sees later
        /// additions and removals.
        /// </summary>
        public event EventHandler<IReadOnlyList<string>> SelectionChanged = null!;
        
        /// <summary>
        /// String content of the textbox part of combobox.
        /// </summary>
        public string ComboTextBoxContent
        {
            get
            {
                // With empty metadata the property has no default, so this returns null until
                // onUserControlLoaded or a caller assigns a string.
                return (string) GetValue(TextBoxProperty);
            }
            set
            {
                SetValue(TextBoxProperty, value);
            }
        }
        /// <summary>
        /// Registered under the name "TextBoxBinding", so XAML bindings must use that name rather
        /// than ComboTextBoxContent.
        /// </summary>
        public static readonly DependencyProperty TextBoxProperty = DependencyProperty.Register(
            "TextBoxBinding", typeof(string),
            typeof(MultiSelectionBox), new FrameworkPropertyMetadata()
        );

        /// <summary>
        /// Entries shown elsewhere. They are only hidden from suggestions and never block addItem.
        /// </summary>
        private List<string> _competitorItems = new List<string>();

        /// <summary>
        /// Parallel to the MultiSelectionBoxItem children of WrapPanel, index for index. removeItem
        /// relies on this when it deletes by child position.
        /// </summary>
        private List<string> _selectedItems = new List<string>();
        private List<string> _items = new List<string>();

        public MultiSelectionBox()
        {
            InitializeComponent();
        }

        private void onUserControlLoaded(object sender, RoutedEventArgs e)
        {
            // Starting from an empty string keeps the Contains and equality checks in
            // showComboBoxEntries from working on a null text.
            ComboTextBoxContent = "";
            // Fills the drop-down with the whole list, fixed entries included, so _items must
            // already be set at this point.
            fillComboBoxEntries(_items);
        }

        public void setSelectableItems(IReadOnlyList<string> items)
        {
            _items.Clear();
            // Three fixed entries come first. For example, items ["A","B"] become ["... ms", Ctrl
            // name, Shift name, "A", "B"]. The list is only read later, by showComboBoxEntries and
            // on load.
            _items.Add("... ms");
            _items.Add(ParseUtil.toString(Key.LeftCtrl));
            _items.Add(ParseUtil.toString(Key.LeftShift));
            _items.AddRange(items);
        }

        public void reset()
        {
            // Clears only the typed text. Selected chips and _selectedItems stay unchanged.
            ComboTextBoxContent = string.Empty;
        }

        public void setStyle(bool inherited)
        {
            foreach (var c in WrapPanel.Children)
            {
                if (c is MultiSelectionBoxItem)
                {
                    (c as MultiSelectionBoxItem).setFont(inherited
                        ? FontStyles.Italic
                        : FontStyles.Normal);
                }
            }
        }

        /// <summary>
        /// Shows the entry's keys as the selected items, without raising SelectionChanged.
        /// </summary>
        public void setSelectedItem(core.settings.KeyEntry keyEntry)
        {
            // Handlers are detached before the chips are discarded, so an old chip cannot call
            // removeItem on this control later.
            foreach (var c in WrapPanel.Children)
            {
                if (c is MultiSelectionBoxItem)
                {
                    (c as MultiSelectionBoxItem)!.ItemDeleted -= onMultiSelectionBoxItemDeleted;
                }
            }
            WrapPanel.Children.Clear();
            _selectedItems.Clear();
            foreach (var key in keyEntry.transparent)
            {
                // Silent adds raise no SelectionChanged for a programmatic load, and duplicate
                // keys in the entry are dropped by the searchItem check.
                addItem(key, silent: true);
            }
            setStyle(keyEntry.isInherited);
        }

        /// <summary>
        /// Replaces the whole exclusion list. It only affects which suggestions showComboBoxEntries
        /// offers.
        /// </summary>
        public void setCompetitorItem(core.settings.KeyEntry keyEntry)
        {
            _competitorItems.Clear();
            _competitorItems.AddRange(keyEntry.transparent);
        }

        /// <summary>
        /// Add standardized command if not already existend.
        /// </summary>
        /// <param name="standardizedCommand"></param>
        /// <returns>bool if added</returns>
        public bool addItem(IReadOnlyList<string> standardizedCommand)
        {
            // Each string is added silently and the results are ORed, so one event is raised for
            // the whole batch. For example, with "a" already selected, ["a","a","b"] adds only
            // "b", returns true and raises one event. An empty list returns false and raises
            // nothing.
            var ret = false;
            foreach (var sc in standardizedCommand)
            {
                ret |= addItem(sc, silent: true);
            }

            if (ret)
            {
                SelectionChanged?.Invoke(this, _selectedItems);
            }
            return ret;
        }

        /// <summary>
        /// Add standardized command if not already existend.
        /// </summary>
        /// <param name="standardizedCommand"></param>
        /// <returns>bool if added</returns>
        public bool addItem(string standardizedCommand, bool silent = false)
        {
            // Duplicates are found by exact, case-sensitive comparison with chip content.
            if (searchItem(standardizedCommand))
            {
                return false;
            }
            // The chip and the string are appended together, which keeps _selectedItems aligned
            // with WrapPanel.Children.
            var item = new MultiSelectionBoxItem() { ItemContent = standardizedCommand, Margin = new Thickness(4) };
            item.ItemDeleted += onMultiSelectionBoxItemDeleted;
            WrapPanel.Children.Add(item);
            _selectedItems.Add(standardizedCommand);
            if (!silent)
            {
                SelectionChanged?.Invoke(this, _selectedItems);
            }
            return true;
        }

        public bool removeItem(string standardizedCommand)
        {
            // The loop index serves for both the children and _selectedItems, so the two must hold
            // the same items in the same order. Only the first match is removed.
            for (int i = 0; i < WrapPanel.Children.Count; i++)
            {
                if (WrapPanel.Children[i] is MultiSelectionBoxItem &&
                    (WrapPanel.Children[i] as MultiSelectionBoxItem)!.ItemContent == standardizedCommand)
                {
                    WrapPanel.Children.RemoveAt(i);
                    _selectedItems.RemoveAt(i);
                    SelectionChanged?.Invoke(this, _selectedItems);
                    return true;
                }
            }
            return false;
        }

        public bool removeItem(MultiSelectionBoxItem item)
        {
            // Items that are not in the panel return false without touching state or raising the
            // event.
            if (WrapPanel.Children.Contains(item))
            {
                item.ItemDeleted -= onMultiSelectionBoxItemDeleted;
                // The index must be read before the child is removed. After the removal IndexOf
                // would give -1 and RemoveAt(-1) would throw.
                _selectedItems.RemoveAt(WrapPanel.Children.IndexOf(item));
                WrapPanel.Children.Remove(item);
                // Unlike the other paths, this one passes a read-only wrapper, though it still
                // views the live list.
                SelectionChanged?.Invoke(this,_selectedItems.AsReadOnly());
                return true;
            }
            return false;
        }

        public bool searchItem(string standardizedCommand)
        {
            for (int i = 0; i < WrapPanel.Children.Count; i++)
            {
                // The search goes by the displayed chip text, so it agrees with _selectedItems
                // only while the two stay aligned.
                if (WrapPanel.Children[i] is MultiSelectionBoxItem &&
                    (WrapPanel.Children[i] as MultiSelectionBoxItem)!.ItemContent == standardizedCommand)
                {
                    return true;
                }
            }
            return false;
        }

        public bool searchCompetitorItem(string standardizedCommand)
        {
            return _competitorItems.Contains(standardizedCommand);
        }

        #region Event Handling Box
        /// <summary>
        /// Remove item if deleted.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void onMultiSelectionBoxItemDeleted(object sender, EventArgs e)
        {
            // A chip raises this when the user deletes it. The handler removes the chip and its
            // string and raises SelectionChanged.
            Assert.assert(sender is MultiSelectionBoxItem, "");
            removeItem((MultiSelectionBoxItem)sender);
        }

        private void onComboTextBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            showComboBoxEntries();
        }

        /// <summary>
        /// Enter key commands.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void onTextBoxPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The text is parsed first so every branch below can use the current modifier
            // (controlKey) and main key (concreteKey).
            bool parsed = ParseUtil.parseKey(_items, ComboTextBoxContent, out var controlKey, out var concreteKey);
            // Text that reads as a time takes its own branch and always returns, so none of the
            // key-combination handling below runs for it.
            if (ParseUtil.parseTime(ComboTextBoxContent, out var time))
            {
                Regex regex = new Regex("^[0-9]$");
                // Digits and plus keep editing the time. The caret is moved to the end, so the
                // character goes after the existing text.
                if (regex.IsMatch(ParseUtil.toString(e.Key)) || e.Key == Key.OemPlus)
                {
                    ComboTextBox!.CaretIndex = Int32.MaxValue;
                    ComboTextBox.Focus();
                }
                // Enter accepts the time only when "... ms" is the sole suggestion. For example, a
                // parsed time of 250 ms is added as "250 ms", with F0 rounding to whole
                // milliseconds.
                if ((e.Key == Key.Return || e.Key == Key.Return) &&
                    (SearchComboBox.ItemsSource as List<ComboBoxItem>)!.Count == 1 &&
                    (SearchComboBox.ItemsSource as List<ComboBoxItem>)![0].Content.ToString() == "... ms" &&
                    ParseUtil.isTimeValid(ComboTextBoxContent))
                {
                    addItem(string.Format("{0:F0} ms", time.TotalMilliseconds));
                    ComboTextBoxContent = string.Empty;

                    e.Handled = true;
                    return;
                }
                return;
            }
            // Pressing Ctrl writes a Ctrl prefix into the text instead of typing anything.
            if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
            {
                // Auto-repeat sends Ctrl key-downs while the key is held, and this check keeps the
                // prefix from being written more than once.
                if (_autoAddedCtrl)
                    return;
                if (controlKey == Key.None)
                {
                    // Text without a modifier gets the Ctrl name in front of what was typed.
                    ComboTextBoxContent = ParseUtil.toString(e.Key, Key.None) + ComboTextBoxContent;
                }
                else if (controlKey == Key.LeftShift || controlKey == Key.RightShift)
                {
                    // A Shift combination is replaced by Ctrl with the same main key, which is
                    // appended through its Key enum name.
                    ComboTextBoxContent = ParseUtil.toString(e.Key) + concreteKey;
                }
                ComboTextBox!.CaretIndex = Int32.MaxValue;
                e.Handled = true;
                _autoAddedCtrl = true;
                return;
            }
            // Mirrors the Ctrl branch for Shift, with _autoAddedShift as its repeat guard.
            if (e.Key == Key.LeftShift || e.Key == Key.RightShift)
            {
                if (_autoAddedShift)
                    return;
                if (controlKey == Key.None)
                {
                    ComboTextBoxContent = ParseUtil.toString(e.Key, Key.None) + ComboTextBoxContent;
                }
                else if (controlKey == Key.LeftCtrl || controlKey == Key.RightCtrl)
                {
                    ComboTextBoxContent = ParseUtil.toString(e.Key) + concreteKey;
                }
                ComboTextBox!.CaretIndex = Int32.MaxValue;
                e.Handled = true;
                _autoAddedShift = true;
                return;
            }
            if (e.Key == Key.Escape)
            {
                // On an empty text box, Escape enters its own key name, so Escape can be chosen as
                // a key. Otherwise it clears the text and closes the list.
                if (ComboTextBoxContent == string.Empty)
                {
                    ComboTextBoxContent = ParseUtil.toString(e.Key);
                    ComboTextBox!.Focus();
                }
                else
                {
                    ComboTextBoxContent = string.Empty;
                    SearchComboBox.IsDropDownOpen = false;
                }
                ComboTextBox!.CaretIndex = Int32.MaxValue;
                e.Handled = true;
                return;
            }
            // Enter is always marked handled, so the combo box never gets it, even when nothing is
            // added.
            if (e.Key == Key.Return || e.Key == Key.Enter)
            {
                // get selected item
                if (ComboTextBoxContent == string.Empty)
                {
                    // On an empty text box, Enter enters its own key name, the same way Escape
                    // does.
                    ComboTextBoxContent = ParseUtil.toString(controlKey, e.Key);
                    ComboTextBox!.CaretIndex = Int32.MaxValue;
                }
                else if ((SearchComboBox.ItemsSource as List<ComboBoxItem>)!.Count == 1)
                {
                    var tmp = (SearchComboBox.ItemsSource as List<ComboBoxItem>)![0].Content.ToString();
                    // The time placeholder is not added here, because times are only accepted
                    // through the time branch above.
                    if (tmp != "... ms")
                    {
                        addItem(ParseUtil.toString(controlKey) + tmp);
                        ComboTextBoxContent = string.Empty;
                    }
                }
                else if (parsed)
                {
                    // With several suggestions, the text is added only if it parses as a full key
                    // combination.
                    addItem(ParseUtil.toString(controlKey, concreteKey));
                    ComboTextBoxContent = string.Empty;
                }
                e.Handled = true;
                return;
            }
            if (
                e.Key != Key.Back &&
                e.Key != Key.Delete &&
                e.Key != Key.OemPlus
               )
            {
                // Up and Down move focus to the combo box so that the arrow keys move through the
                // suggestion list.
                if (e.Key == Key.Down || e.Key == Key.Up)
                {
                    SearchComboBox.Focus();
                    return;
                }
                // While a modifier is held, a key press adds its key name to the text rather than
                // its character. For example, after Ctrl writes its prefix, pressing A adds A's
                // key name after it.
                if (
                    Keyboard.IsKeyDown(Key.LeftCtrl) ||
                    Keyboard.IsKeyDown(Key.RightCtrl) ||
                    Keyboard.IsKeyDown(Key.LeftShift) ||
                    Keyboard.IsKeyDown(Key.RightShift)
                )
                {
                    if (e.Key == Key.Return || e.Key == Key.Return)
                    {
                        if ((SearchComboBox.ItemsSource as List<ComboBoxItem>)!.Count == 1)
                        {
                            var tmp = (SearchComboBox.ItemsSource as List<ComboBoxItem>)![0].Content.ToString();
                            addItem(ParseUtil.toString(controlKey) + tmp);
                            ComboTextBoxContent = string.Empty;
                            e.Handled = true;
                            return;
                        }
                    }
                    if (e.Key != Key.Left && e.Key != Key.Right && e.Key != Key.Home && e.Key != Key.End)
                    { // do not append text on navigation keys
                        ComboTextBoxContent += ParseUtil.toString(e.Key);
                        ComboTextBox!.CaretIndex = Int32.MaxValue;
                        e.Handled = true;
                        return;
                    }
                }
                else
                {
                    // With no modifier held, a letter, digit or plus brings focus back to the text
                    // box so the character lands there, for example after Down moved focus to the
                    // list.
                    Regex regex = new Regex("^[a-zA-Z0-9]$");
                    if (regex.IsMatch(ParseUtil.toString(e.Key)) || e.Key == Key.OemPlus)
                    {
                        ComboTextBox!.Focus();
                    }
                }
            }
        }

        private void onTextBoxKeyUp(object sender, KeyEventArgs e)
        {
            bool parsed = ParseUtil.parseKey(_items, ComboTextBoxContent, out var controlKey, out var concreteKey);
            // When the key is released, a prefix that is still dangling is cleared. For example,
            // "X+" splits into ["X",""], so the text becomes "". Text with a main key after the
            // '+' is left as it is.
            if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
            {
                if (_autoAddedCtrl)
                {
                    var text = ComboTextBoxContent.Split('+');
                    if (text.Length == 2 && text[1] == "")
                    {
                        ComboTextBoxContent = text[text.Length - 1];
                    }
                    _autoAddedCtrl = false;
                }
            }
            if (e.Key == Key.LeftShift || e.Key == Key.RightShift)
            {
                if (_autoAddedShift)
                {
                    var text = ComboTextBoxContent.Split('+');
                    if (text.Length == 2 && text[1] == "")
                    {
                        ComboTextBoxContent = text[text.Length - 1];
                    }
                    // The flag is cleared so the next press of the modifier can write its prefix
                    // again.
                    _autoAddedShift = false;
                }
            }
        }

        /// <summary>
        /// Add content of combobox
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void onComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only a change that adds exactly one item is handled. Clearing the selection adds
            // none and is ignored.
            if (e.AddedItems.Count != 1)
            {
                return;
            }
            // The entry is deselected after it is read, so picking the same entry again raises
            // SelectionChanged again.
            var selection = (e.AddedItems[0] as ComboBoxItem)!.Content.ToString()!;
            (e.AddedItems[0] as ComboBoxItem)!.IsSelected = false;
            bool parsed = ParseUtil.parseKey(_items, ComboTextBoxContent, out var controlKey, out var concreteKey);

            bool parsedSelection = ParseUtil.parseKey(_items, selection, out var selControlKey, out var selConcreteKey);
            // The time placeholder adds the typed time only if it is valid and parses. Otherwise
            // the text is left for further editing.
            if (selection == "... ms")
            {
                if (ParseUtil.isTimeValid(ComboTextBoxContent) && ParseUtil.parseTime(ComboTextBoxContent, out var time))
                {
                    addItem(string.Format("{0:F0} ms", time.TotalMilliseconds));
                    ComboTextBoxContent = string.Empty;
                }
            }
            else if (selControlKey != Key.None && selConcreteKey == Key.None)
            {
                ComboTextBoxContent = ParseUtil.toString(selControlKey);
                ComboTextBox!.CaretIndex = Int32.MaxValue;
            }
            else if (controlKey != Key.None && selConcreteKey != Key.None)
            {
                addItem(ParseUtil.toString(controlKey, selConcreteKey));
                SearchComboBox.IsDropDownOpen = false;
                _autoAddedCtrl = false;
                _autoAddedShift = false;
                ComboTextBoxContent = string.Empty;
            }
            else
            {
                // With no typed modifier, the chosen key is added by itself.
                addItem(ParseUtil.toString(selConcreteKey));
                SearchComboBox.IsDropDownOpen = false;
                _autoAddedCtrl = false;
                _autoAddedShift = false;
                ComboTextBoxContent = string.Empty;
            }
        }

        /// <summary>
        /// Show comboboxEntries if TextBox gets focus.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void onTextBoxFocus(object sender, RoutedEventArgs e)
        {
            showComboBoxEntries();
        }

        private void showComboBoxEntries()
        {
            bool parsed = ParseUtil.parseKey(_items, ComboTextBoxContent, out var controlKey, out var concreteKey);
            List<string> entries;
            // A valid time narrows the suggestions to the single "... ms" entry, which the Enter
            // and selection handlers check for.
            if (ParseUtil.isTimeValid(ComboTextBoxContent))
            {
                entries = new List<string>();
                entries.Add("... ms");
            }
            else
            {
                if (concreteKey == Key.None && controlKey == Key.None)
                {
                    // Plain text is matched as a case-insensitive substring, so an empty text
                    // matches every entry. Entries already selected or held in _competitorItems
                    // are skipped. For example, "a" suggests "A" unless "A" is already chosen.
                    entries = _items.FindAll(
                        e => e.Contains(ComboTextBoxContent, StringComparison.OrdinalIgnoreCase) &&
                        !searchItem(e) &&
                        !searchCompetitorItem(e));
                }
                else // has control key
                {
                    // With a modifier typed, only the part returned by getCommandString is
                    // matched. The exclusion checks use the full modifier-plus-entry string, so a
                    // combination that is already chosen disappears.
                    var cmdString = ParseUtil.getCommandString(ComboTextBoxContent);
                    entries = _items.FindAll(
                        e => e.Contains(cmdString, StringComparison.OrdinalIgnoreCase) &&
                        !searchItem(ParseUtil.toString(controlKey) + e) &&
                        !searchCompetitorItem(ParseUtil.toString(controlKey) + e));
                }
            }
            if (entries != null && entries.Count > 0)
            {
                fillComboBoxEntries(entries);
                SearchComboBox.IsDropDownOpen = true;
            }
            else
            {
                // With no suggestions the list closes and focus goes back to the end of the text,
                // so typing can continue.
                SearchComboBox.IsDropDownOpen = false;
                ComboTextBox!.CaretIndex = Int32.MaxValue;
                ComboTextBox.Focus();
            }
        }

        private void fillComboBoxEntries(List<string> list)
        {
            if (list == null)
            {
                return;
            }
            // The handler is detached while ItemsSource is replaced, so swapping the list does not
            // trigger onComboBoxSelectionChanged and add an entry.
            SearchComboBox.SelectionChanged -= onComboBoxSelectionChanged;
            SearchComboBox.ItemsSource = null;
            var newList = new List<ComboBoxItem>();
            for (int i = 0; i < list.Count; i++)
            {
                var comboBoxEntry = new ComboBoxItem() { Content = list[i] };
                newList.Add(comboBoxEntry);
            }
            // Each call builds new ComboBoxItem objects, and the key handlers cast ItemsSource
            // back to List<ComboBoxItem>.
            SearchComboBox.ItemsSource = new List<ComboBoxItem>(newList);
            SearchComboBox.SelectionChanged += onComboBoxSelectionChanged;
        }
        #endregion

        #region Fixes
        /// <summary>
        /// Fix that home/end are used in combobox textbox.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void onCommandBindingExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Marking the command as handled stops it here, so Home and End stay in the text box.
            e.Handled = true;
        }

        /// <summary>
        /// Fix that when clicking on panel, which is a bit away from the content, nothing happens.
        /// Clicking in the middle of the combobox open it.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void onWrapPanelMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Opening the list here lets a click on empty panel space show the suggestions too.
            SearchComboBox.IsDropDownOpen = true;
        }

        /// <summary>
        /// Fix that underlying MainWindow Key-Events are not fired anymore.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void onPopupOpened(object sender, EventArgs e)
        {
            // Keyboard focus goes to the text box while the list is open, so typing reaches the
            // key handlers of this control.
            Keyboard.Focus(ComboTextBox);
        }

        /// <summary>
        /// Fix that underlying MainWindow Key-Events are not fired anymore.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void onPopupClosed(object sender, EventArgs e)
        {
            // Clearing keyboard focus on close lets key events go back to the window.
            Keyboard.Focus(null);
        }

        /// <summary>
        /// Make private variable available.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void onComboTextBoxLoaded(object sender, RoutedEventArgs e)
        {
            // Captures the template's text box. All caret and focus handling depends on this
            // having run.
            ComboTextBox = sender as TextBox;
        }
        #endregion
    }
}
