/*
 * Builds one grid row for editing a single experiment action: a label, a type selector and, for
 * exit actions, a slot selector offering 0 to 7. The constructor copies the action list and draws
 * the row from entry i. Selection handlers write back into that copy: a type change replaces the
 * entry with a new exit action or null, and a slot change sets the slot on the existing exit
 * action. Extra controls are tracked so that a type change can remove them before new ones are
 * built.
 */
using core.project;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace cydetra.gui.project {
	public partial class ActionControl : UserControl {

        public ActionControl(IReadOnlyList<ExperimentAction> actions, Int32 i) {
            // The list is copied, so replacing an entry here leaves the caller's list unchanged.
            // The action objects themselves are shared, so slot edits do reach them.
            m_actions = new List<ExperimentAction>(actions);
            m_actionInd = i;
            m_actionControls = new List<UIElement>();
			this.InitializeComponent();

            //m_label
            m_label = new Label();
            m_label.Content = String.Format("Action {0}:", i);
            m_label.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
            Grid.SetColumn(m_label, 0);
            this.grid.Children.Add(m_label);

            //m_typeChoice
            m_typeChoice = new System.Windows.Controls.ComboBox();
            m_typeChoice.Items.Add("<Choose Action>");
            m_typeChoice.Items.Add("Exit Node");
            Grid.SetRow(m_typeChoice, 0);
            Grid.SetColumn(m_typeChoice, 1);
            this.grid.Children.Add(m_typeChoice);
            // The handler is attached before SelectedIndex is set, so the assignments below fire
            // it. For an exit action it finds the entry already an ActionExit and does nothing.
            // Otherwise, selecting index 0 makes it set this copy's entry to null.
            m_typeChoice.SelectionChanged += onTypeChanged;
            if (actions[i] is ActionExit) {
                m_typeChoice.SelectedIndex = 1;
                ActionExit action = actions[i] as ActionExit;
                m_slotChoice = new System.Windows.Controls.ComboBox();
                m_slotChoice.SelectionChanged += onSlotChanged;
                Grid.SetRow(m_slotChoice, 0);
                Grid.SetColumn(m_slotChoice, 2);

                for (Int32 j = 0; j < 8; j++) {
                    m_slotChoice.Items.Add(String.Format("{0}", j));
                }
                // onSlotChanged is already attached, so this selection writes the same slot value
                // back into the action.
                m_slotChoice.SelectedIndex = action.slot;
                this.grid.Children.Add(m_slotChoice);
                m_actionControls.Add(m_slotChoice);
            } else {
                m_typeChoice.SelectedIndex = 0;
            }
           
        }

        /// <summary>
        /// Later handlers index m_actions with this value, so it must stay within the range of the
        /// copied list.
        /// </summary>
        public void setActionIndId(Int32 id) {
            m_actionInd = id;
            m_label.Content = String.Format("Action {0}:", id);
        }

        private void onTypeChanged(Object sender, SelectionChangedEventArgs e) {
            if (m_typeChoice.SelectedIndex == 1) {
                // Skips the rebuild when the entry is already an exit action, which is the case
                // when the constructor selects index 1 for an existing one.
                if(m_actions[m_actionInd] == null || !(m_actions[m_actionInd] is ActionExit)) {
                    foreach (UIElement element in m_actionControls) {
                        this.grid.Children.Remove(element);
                    }
                    m_actionControls.Clear();

                    // A newly chosen exit action starts at slot 0, and the new slot box selects it
                    // to match.
                    m_actions[m_actionInd] = new ActionExit(0);
                    ActionExit action = m_actions[m_actionInd] as ActionExit;
                    m_slotChoice = new System.Windows.Controls.ComboBox();
                    m_slotChoice.SelectionChanged += onSlotChanged;
                    Grid.SetRow(m_slotChoice, 0);
                    Grid.SetColumn(m_slotChoice, 2);

                    for (Int32 j = 0; j < 8; j++) {
                        m_slotChoice.Items.Add(String.Format("{0}", j));
                    }
                    m_slotChoice.SelectedIndex = action.slot;
                    this.grid.Children.Add(m_slotChoice);
                    m_actionControls.Add(m_slotChoice);
                }
            } else {
                // Index 0 (the placeholder) or -1 means no action, so the slot controls are
                // removed and the entry is cleared to null.
                foreach (UIElement element in m_actionControls) {
                    this.grid.Children.Remove(element);
                }
                m_actionControls.Clear();
                m_actions[m_actionInd] = null;
            }
            
        }

        private void onSlotChanged(Object sender, SelectionChangedEventArgs e) {
            if (m_actions[m_actionInd] is ActionExit) {
                (m_actions[m_actionInd] as ActionExit).slot = m_slotChoice.SelectedIndex;
            }
        }

        private List<ExperimentAction>      m_actions;
        private Int32                       m_actionInd;

        private System.Windows.Controls.ComboBox m_typeChoice;
        /// <summary>
        /// Controls shown after the type box for the current action type, kept so that a type
        /// change can take them off the grid.
        /// </summary>
        private List<UIElement>             m_actionControls;
        private Label                       m_label;
        private System.Windows.Controls.ComboBox m_slotChoice;
    }
}
