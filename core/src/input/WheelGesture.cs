/*
 * Matches a mouse-wheel gesture by scroll direction. The base MouseGesture first checks the wheel
 * action and modifiers. The sign of the wheel delta then decides the match: Up needs a positive
 * delta, Down a negative one, and None exactly zero.
 */
using System.Windows;
using System.Windows.Input;

namespace core.input {
    public class WheelGesture : MouseGesture {

        public enum Move {
            None,
            Up,
            Down
        }

        private readonly Move move;

        public WheelGesture(Move move) : base(MouseAction.WheelClick) {
            this.move = move;
        }

        public WheelGesture(Move move, ModifierKeys modifiers) : base(MouseAction.WheelClick, modifiers) {
            this.move = move;
        }

        public override bool Matches(object targetElement, InputEventArgs inputEventArgs) {
            // Wrong modifiers or a non-wheel action fail here, before the delta is read.
            if (!base.Matches(targetElement, inputEventArgs)) {
                return false;
            }
            MouseWheelEventArgs mouseWheelEventArgs = inputEventArgs as MouseWheelEventArgs;
            if (mouseWheelEventArgs == null)
                return false;

            // A delta of 120 matches Up only, and -120 matches Down only.
            switch (move) {
                case Move.None: return mouseWheelEventArgs.Delta == 0;
                case Move.Up: return 0 < mouseWheelEventArgs.Delta;
                case Move.Down: return mouseWheelEventArgs.Delta < 0;
                default: return false;
            }
        }
    }
}
