/*
 * Recognises a key sequence pressed under fixed modifiers, such as Ctrl+K then Ctrl+C, by tracking
 * progress through the key list across successive Matches calls. A wrong modifier, non-key event
 * or unexpected key resets progress. Each correct intermediate key marks its event handled and
 * returns false. Only the final key returns true.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace core.input {
    public class MultiKeyGesture : KeyGesture {

        /// <summary>
        /// Position of the next expected key; it persists between events, so each instance tracks
        /// one sequence at a time.
        /// </summary>
        private int index;

        private readonly List<Key> keys;

        public MultiKeyGesture(ModifierKeys modifiers, params Key[] keys) : this(string.Empty, modifiers, keys) {
        }

        /// <summary>
        /// The first key is passed to the base gesture, so an empty key array throws here.
        /// </summary>
        public MultiKeyGesture(string displayString, ModifierKeys modifiers, params Key[] keys) : base(keys[0], modifiers, displayString) {
            this.keys = new List<Key>(keys);
        }

        public override bool Matches(object targetElement, InputEventArgs inputEventArgs) {
            if (Modifiers != Keyboard.Modifiers) {
                index = 0;
                return false;
            }

            KeyEventArgs keyEventArgs = inputEventArgs as KeyEventArgs;
            if (keyEventArgs == null) {
                index = 0;
                return false;
            }

            if (keys[index] != keyEventArgs.Key) {
                index = 0;
                return false;
            }

            index++;
            // With keys A, B: pressing A moves index to 1 and returns false, then B reaches Count
            // 2, resets and returns true.
            if (index != keys.Count) {
                inputEventArgs.Handled = true;
            } else {
                index = 0;
                return true;
            }
            return false;
        }
    }
}
