/*
 * Defines three kinds of state variable (a number, a string and a point), each holding one
 * private-set value that is serialized and exposed as display text. Two variables are comparable
 * only when they are the same kind and have equal names; otherwise compare returns null. Numeric
 * variables remember whether they were built from an int or a double, which decides both their
 * display text and which constructor clone uses.
 */
#region

using System;
using System.Runtime.Serialization;
using System.Windows;
using core.util;

#endregion

namespace core.project {
    /// <summary>numeric value that adapts between int and double</summary>
    [DataContract(Namespace = "braralio")]
    public class StateVariableNumeric : StateVariable {
        /// <summary>
        /// Set only by the chosen constructor overload and serialized, so a value built from an int
        /// still shows and clones as an int after a round trip.
        /// </summary>
        [DataMember(Name = "IsFloating")] private bool _isFloat;

        private double _value;

        [DataMember(Name = "Value")]
        public double value {
            get => _value;
            private set => _value = value;
        }

        /// <summary>
        /// The int cast only drops a fractional part for float values, so 2.5 shows as "2.5" when
        /// floating, while an int-built 3 shows as "3".
        /// </summary>
        public override string valueString => "" + (_isFloat ? value : (int) value);

        public StateVariableNumeric(string name, double value) : this(new StateKey {key = name}, name, value) { }

        public StateVariableNumeric(StateKey key, string name, double value) : base(key, name) {
            _isFloat = true;
            this.value = value;
        }

        public StateVariableNumeric(string name, int value) : this(new StateKey {key = name}, name, value) { }

        public StateVariableNumeric(StateKey key, string name, int value) : base(key, name) {
            _isFloat = false;
            this.value = value;
        }

        public override bool isComparableTo(StateVariable other) =>
            other is StateVariableNumeric && name.Equals(other.name);

        /// <summary>
        /// Returns -1, 0 or 1 by value, or null when the other variable is a different kind or has
        /// another name.
        /// </summary>
        public override int? compare(StateVariable rhsVariable) {
            if (!isComparableTo(rhsVariable)) {
                return null;
            }
            var otherValue = ((StateVariableNumeric) rhsVariable).value;
            if (value < otherValue) {
                return -1;
            }
            if (value == otherValue) {
                return 0;
            }
            // Only reached when the value is neither smaller nor equal, which for non-NaN doubles
            // means it is larger.
            Assert.assert(value > otherValue);
            return 1;
        }

        public override StateVariable clone() {
            if (_isFloat) {
                return new StateVariableNumeric(key, name, value);
            }
            // The cast is exact here because a non-floating value was always stored from an int.
            return new StateVariableNumeric(key, name, (int) value);
        }
    }

    /// <summary>class for holding a string</summary>
    [DataContract(Namespace = "braralio")]
    public class StateVariableString : StateVariable {
        private string _value;

        [DataMember(Name = "Value")]
        public string value {
            get => _value;
            private set => _value = value;
        }

        public override string valueString => value;

        public StateVariableString(StateKey key, string name, string value) : base(key, name) {
            this.value = value;
        }

        public override bool isComparableTo(StateVariable other) =>
            other is StateVariableString && name.Equals(other.name);

        public override int? compare(StateVariable other) {
            if (!isComparableTo(other)) {
                return null;
            }
            string otherString = ((StateVariableString) other).value;
            // Uses culture-invariant linguistic rules, not ordinal comparison, so the sign follows
            // text order rather than raw character codes.
            return String.Compare(value, otherString, StringComparison.InvariantCulture);
        }

        public override StateVariable clone() => new StateVariableString(key, name, value);
    }


    /// <summary>class for holding a point</summary>
    [DataContract(Namespace = "braralio")]
    public class StateVariablePoint : StateVariable {
        private Point _value;

        [DataMember(Name = "Value")]
        public Point value {
            get => _value;
            private set => _value = value;
        }

        /// <summary>
        /// A point at X 3 and Y 4 shows as "(3|4)".
        /// </summary>
        public override string valueString => $"({value.X}|{value.Y})";

        public StateVariablePoint(string name, Point value) : base(new StateKey {key = name}, name) {
            this.value = value;
        }

        public override bool isComparableTo(StateVariable other) =>
            other is StateVariablePoint && name.Equals(other.name);

        public override int? compare(StateVariable rhsVariable) {
            if (!isComparableTo(rhsVariable)) {
                return null;
            }
            var otherValue = ((StateVariablePoint) rhsVariable).value;
            // A point is only greater or equal when both coordinates are at least the other's; for
            // example (1,5) against (2,3) gives -1 because X is smaller.
            if (!(value.X >= otherValue.X) || !(value.Y >= otherValue.Y)) {
                return -1;
            }
            if (value.X == otherValue.X && value.Y == otherValue.Y) {
                return 0;
            }
            Assert.assert(otherValue.X <= value.X);
            Assert.assert(otherValue.Y <= value.Y);
            return 1;
        }

        /// <summary>
        /// The clone gets a fresh key made from the name, not the original key object.
        /// </summary>
        public override StateVariable clone() => new StateVariablePoint(name, value);
    }
}
