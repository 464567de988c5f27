/*
 * Edits a NodeSettings' continue and abort key selections through two MultiSelectionBox rows, each
 * offering every entry of KeyEntry.VALID_KEYS. updateControl must be called before any other
 * interaction, since the handlers read _setting. Data flows both ways: user picks are written into
 * the setting's entries, and the entries' Changed events refresh the boxes and tooltips and raise
 * this control's own selection events. A shared flag keeps selections set by code from being
 * written back into the setting.
 */
using core.settings;
using core.util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace cydetra.gui.controls
{
    /// <summary>
    /// Interaction logic for KeySettingControl.xaml
    /// </summary>
    public partial class KeySettingControl : UserControl
    {
        /// <summary>
        /// This is null until updateControl runs, and the handlers use it without checking.
        /// </summary>
        private NodeSettings _setting                       = null;

        // These sets of booleans are used to control the events triggring, due to the settings have listeners
        private bool _updateByUIElment                      = false;

        /// <summary>
        /// Raised with the entry's transparent list after any change to the setting, whether it was
        /// made here or elsewhere.
        /// </summary>
        public event EventHandler<IReadOnlyList<string>> ContinueSelectionChanged;
        public event EventHandler<IReadOnlyList<string>> AbortSelectionChanged;

        public KeySettingControl()
        {
            InitializeComponent();

            abortConditionsBox.setSelectableItems(KeyEntry.VALID_KEYS);
            abortConditionsBox.SelectionChanged         += onSelectionChanged;

            continueConditionsBox.setSelectableItems(KeyEntry.VALID_KEYS);
            continueConditionsBox.SelectionChanged      += onSelectionChanged;
        }

        public void hideAbortSelection()
        {
            // Collapses the abort row to zero height; its controls still exist.
            abortRow.Height = new GridLength(0, GridUnitType.Pixel);
        }

        public void updateControl(
            NodeSettings setting, 
            string       continueLabelContent="Continue Condition",
            string       abortLabelContent="Abort Condition")
        {
            // Detach from the previous setting so that its later changes no longer update this
            // control.
            if (_setting != null)
            {
                _setting.abort.Changed          -= onAbortChanged;
                _setting.continuee.Changed      -= onContinueChanged;
            }

            _setting                            = setting;
            updateAbortToolTips();
            updateContinueToolTips();

            labelAbort.Content                  = abortLabelContent;
            labelContinue.Content               = continueLabelContent;

            // The flag is raised while the boxes are filled, so any SelectionChanged they raise is
            // ignored instead of written back into the setting.
            _updateByUIElment                   = true;
            abortConditionsBox.setSelectedItem(_setting.abort);
            // Each box is given the other row's entry as its competitor.
            abortConditionsBox.setCompetitorItem(_setting.continuee);
            continueConditionsBox.setSelectedItem(_setting.continuee);
            continueConditionsBox.setCompetitorItem(_setting.abort);
            _updateByUIElment                   = false;

            // Subscribing last means the boxes are already filled when the first Changed event
            // arrives.
            _setting.abort.Changed              += onAbortChanged;
            _setting.continuee.Changed          += onContinueChanged;
        }

        private void updateAbortToolTips()
        {
            resetAbort.ToolTip                  = makeResetTooltip(
                _setting.parentIdentifier,
                _setting.abort.inherited);
            abortConditionsBox.WrapPanel.ToolTip = makePanelTooltip(
                _setting.parentIdentifier,
                _setting.abort.isInherited);
        }

        private void updateContinueToolTips()
        {
            resetContinue.ToolTip               = makeResetTooltip(
                _setting.parentIdentifier,
                _setting.continuee.inherited);
            continueConditionsBox.WrapPanel.ToolTip = makePanelTooltip(
                _setting.parentIdentifier,
                _setting.continuee.isInherited);
        }

        private string makeResetTooltip(string parentIdentifier, IReadOnlyList<string> values)
        {
            Assert.assert(parentIdentifier != null);
            Assert.assert(values != null);

            string lineBreak                    = Environment.NewLine;
            // Example: parent "A" with values Space and Enter gives "Reset to A:", then "[Space]"
            // and "[Enter]" on separate lines.
            string joinedString                 = String.Join(lineBreak, values.Select(s => "[" + s + "]"));
            return "Reset to " + parentIdentifier + ":" + lineBreak + joinedString;
        }

        private string makePanelTooltip(string parentIdentifier, bool isInherited)
        {
            Assert.assert(parentIdentifier != null);

            // The panel tooltip reports only whether the entry is inherited, never its values.
            if(!isInherited)
            {
                return "Custom settings";
            }

            return "Inherited from " + parentIdentifier;
        }

        // Event for abort
        private void onAbortChanged(object keyEntry, EventArgs a)
        {
            // This handler does not check the flag, so the display refreshes even when the change
            // came from this control's own box.
            abortConditionsBox.setSelectedItem(_setting.abort);
            continueConditionsBox.setCompetitorItem(_setting.abort);
            updateAbortToolTips();
            AbortSelectionChanged?.Invoke(this, _setting.abort.transparent);
        }

        /// <summary>
        /// Mirror of onAbortChanged for the continue row.
        /// </summary>
        private void onContinueChanged(object keyEntry, EventArgs a)
        {
            continueConditionsBox.setSelectedItem(_setting.continuee);
            abortConditionsBox.setCompetitorItem(_setting.continuee);
            updateContinueToolTips();
            ContinueSelectionChanged?.Invoke(this, _setting.continuee.transparent);
        }

        private void onSelectionChanged(object sender, IReadOnlyList<string> e)
        {
            // If it's triggered while the control itself is updating the settings, ignore it
            // to avoid recursive calls
            if(_updateByUIElment)   
            {
                return;
            }

            _updateByUIElment                   = true;
            // Any sender other than the abort box is treated as the continue box.
            if(sender == abortConditionsBox)
            {
                _setting.abort.set(e);
            }
            else
            {
                _setting.continuee.set(e);
            }
            _updateByUIElment                   = false;
        }

        private void onResetClicked(object sender, RoutedEventArgs e)
        {
            if(_updateByUIElment)
            {
                return;
            }

            _updateByUIElment                   = true;
            if(sender == resetAbort)
            {
                // Null is what the reset buttons send; the button's tooltip lists the parent's
                // values under "Reset to".
                _setting.abort.set(null);
            }
            else
            {
                Assert.assert(sender == resetContinue);
                _setting.continuee.set(null);
            }
            _updateByUIElment                   = false;
        }
    }
}
