using System.Collections.Generic;
using System.Windows.Input;

namespace core.input {
    public partial class MultiKeyGesture {

        public MultiKeyGesture(string displayString, ModifierKeys modifiers, params Key[] keys) : base(keys[0], modifiers, displayString) {
            this.keys = new List<Key>(keys);
        }
    }
}
