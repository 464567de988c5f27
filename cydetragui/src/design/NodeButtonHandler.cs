/*
 * Keeps an ordered list of graph editor nodes paired with actions and tracks one selected entry
 * for step-by-step navigation. Moving the selection restyles the old and new nodes, and
 * executeSelection runs the selected entry's action. An index of -1 means nothing is selected.
 * Clear empties the list and resets the index, while add only appends.
 */
using System;
using System.Collections.Generic;

namespace cydetra.gui.design {
    internal class NodeButtonHandler {

        private class NodeActionPair {
            public GraphEditorNode node;
            public Action action;

            public void execute () {
                action?.Invoke();
            }
        }

        public bool hasSelection => _selectedIndex != -1;

        public void select (int idx) {
            if (idx < 0 || _buttons.Count <= idx) {
                throw new ArgumentOutOfRangeException();
            }

            _selectedIndex = idx;
            _buttons[idx].node.setActivateStyle();
        }

        public void selectPrev () {
            // Does nothing when there is no selection or at the first entry, because both -1 - 1
            // and 0 - 1 are negative.
            if (0 <= (_selectedIndex - 1)) {
                _buttons[_selectedIndex].node.setDefaultStyle();
                _selectedIndex--;
                _buttons[_selectedIndex].node.setActivateStyle();
            }
        }

        public void selectNext () {
            // From no selection (-1), the first call moves to entry 0 without restyling a previous
            // node.
            if ((_selectedIndex + 1) < _buttons.Count) {
                if (hasSelection) {
                    _buttons[_selectedIndex].node.setDeactivateStyle();
                }
                _selectedIndex++;
                _buttons[_selectedIndex].node.setActivateStyle();
            }
        }

        public void resetSelection () {
            if (hasSelection) {
                _buttons[_selectedIndex].node.setDefaultStyle();
                _selectedIndex = -1;
            }
        }

        public void executeSelection () {
            if (hasSelection) {
                _buttons[_selectedIndex].action();
            }
        }

        public void add (GraphEditorNode nodeElement, System.Action action) {
            _buttons.Add(new NodeActionPair() { node = nodeElement, action = action });
        }

        public void clear () {
            _buttons.Clear();
            _selectedIndex = -1;
        }

        private List<NodeActionPair> _buttons = new List<NodeActionPair>();
        private int _selectedIndex = -1;
    }
}
