/*
 * Undo/redo entry of the stimulus designer and of node renames: a pair of actions, the first
 * restores the state before the change, the second applies the change again.
 */
using System;
using core.util;

namespace cydetra.gui.project
{
    public class StimulusDesignHistoryEntry : History.Entry
    {
        private readonly Action _undo;
        private readonly Action _redo;

        public StimulusDesignHistoryEntry(Action undo, Action redo)
        {
            _undo = undo;
            _redo = redo;
        }

        public override void undo()
        {
            _undo();
        }

        public override void redo()
        {
            _redo();
        }
    }
}
