/*
 * Stores one double that can be read as a boolean, an integer or a double, with 0 and 1 standing
 * for false and true. Each setter writes the value and calls notifyChanged only when the stored
 * value differs from what was asked for.
 */
using System.Runtime.Serialization;

namespace core.settings {
    [DataContract (Namespace = "braralio")]
    public class NumericEntry: SettingEntry {
        
        private const int MIN = 0;
        
        private const int MAX = 1;
        
        [DataMember (Name = "KeyValue")]
        private double value;
                
        public bool isBoolean {
            get {
                return (MIN == value) || (MAX == value);
            }
        }
        
        /// <summary>
        /// Compares the value against itself truncated toward zero, so 2.5 gives false and -3.0
        /// gives true.
        /// </summary>
        public bool isInteger {
            get {
                return value == (int)value;
            }
        }
        
        /// <summary>
        /// Any non-zero value counts as true, including 2.0 or -0.5.
        /// </summary>
        public bool asBoolean {
            get {
                return 0 != value;
            }
        }
        
        public int asInteger {
            get {
                return (int)value;
            }
        }
        
        public double asDouble {
            get {
                return value;
            }
        }

        public void SetBoolean (bool value) {
            // A value such as 2 reads as true but is not boolean, so SetBoolean(true) still
            // rewrites it to 1 and notifies.
            if (!isBoolean || (asBoolean != value)) {
                this.value = value
                        ? MAX
                        : MIN
                  ;
                
                notifyChanged (this);
            }
        }

        public void set (bool value) {
            SetBoolean (value);
        }

        public void SetInteger (int value) {
            if (!isInteger || (this.value != value)) {
                this.value = value;
                
                notifyChanged (this);
            }
        }

        public void SetDouble (double value) {
            // NaN never equals itself, so setting NaN notifies every time.
            if (this.value != value) {
                this.value = value;
                
                notifyChanged (this);
            }
        }
    }
}
