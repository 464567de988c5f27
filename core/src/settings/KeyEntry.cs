/*
 * Holds a key-binding setting as a list of key-combination strings that can fall back to a parent
 * entry. When its own list is null, the entry reads through to the parent given to rereference, so
 * a chain of entries resolves to the nearest one that holds keys. Changes go through SetKeys,
 * which copies the list and calls notifyChanged only when equals reports a difference. A static
 * constructor builds the shared default and allowed key lists from strings produced by
 * ParseUtil.toString.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Windows.Input;
using core.util;

namespace core.settings {
    [DataContract (Namespace = "braralio")]
    public class KeyEntry: SettingEntry {
        
        /// <summary>
        /// Serialized under the name KeyValue; null means the entry has no keys of its own and
        /// defers to its parent.
        /// </summary>
        [DataMember (Name = "KeyValue")]
        
        private List<string> keys;
                
        /// <summary>
        /// Holds a single combination, Space alone, filled in by the static constructor.
        /// </summary>
        public static readonly IReadOnlyList<string> DEFAULT_CONTINUE;

        /// <summary>
        /// Holds one combination made of LeftCtrl and Q pressed together, stored as a single string
        /// rather than two entries.
        /// </summary>
        public static readonly IReadOnlyList<string> DEFAULT_ABORT;
        
        /// <summary>
        /// Holds 49 single-key strings: Space, Enter and Escape, the letters A to Z, the top-row
        /// digits 0 to 9 and the number-pad digits 0 to 9.
        /// </summary>
        public static readonly IReadOnlyList<string> VALID_KEYS;

        public bool isInherited {
            get {
                return null == keys;
            }
        }

        /// <summary>
        /// Reads the parent's resolved value and ignores this entry's own keys; the result is null
        /// when no parent has been set.
        /// </summary>
        public IReadOnlyList<string> inherited {
            get {
                return parent?.transparent;
            }
        }

        /// <summary>
        /// Walks up the parent chain until it reaches an entry with its own keys; for example, a
        /// child with null keys under a parent holding one combination returns the parent's list.
        /// The assert requires a parent whenever keys are null, so a root entry must keep a
        /// non-null list.
        /// </summary>
        public IReadOnlyList<string> transparent {
            get {
                IReadOnlyList<string> value = keys?.AsReadOnly ();
                
                Assert.assert (
                    (null != value) || (null != parent)
                );
                
                return value ?? parent.transparent;
            }
        }

        /// <summary>
        /// Not serialized, so after loading it must be set through rereference before transparent
        /// is read on an entry with null keys.
        /// </summary>
        private KeyEntry parent;
        
        public void rereference (KeyEntry parent) {
            this.parent = parent;
        }
        
        /// <summary>
        /// Passing null turns the entry back to inheriting. A non-null value is copied into a new
        /// list, so later changes to the caller's list do not reach this entry.
        /// </summary>
        public void SetKeys (IReadOnlyList<string> value) {
            if (!equals (keys, value)) {
                if (null == value) {
                    keys = null;
                }
                else {
                    keys = new List<string> (value);
                }
                
                notifyChanged (this);
            }
        }
        
        public void set (IReadOnlyList<string> value) {
            SetKeys (value);
        }
        
        /// <summary>
        /// Each list is filled before its field is assigned. Values is then pointed at a fresh
        /// list, so every field keeps its own instance.
        /// </summary>
        static KeyEntry () {
            List<string> values = new List<string>();
            
            values.Add (ParseUtil.toString (new Key[] {Key.Space}));
            
            DEFAULT_CONTINUE = values;
            
            values = new List<string>();
            
            values.Add (ParseUtil.toString (new Key[] {Key.LeftCtrl, Key.Q}));
            
            DEFAULT_ABORT = values;
            
            values = new List<string>();
            
            values.Add (ParseUtil.toString (new Key[] {Key.Space}));
            values.Add (ParseUtil.toString (new Key[] {Key.Enter}));
            values.Add (ParseUtil.toString (new Key[] {Key.Escape}));
            
            values.Add (ParseUtil.toString (new Key[] {Key.A}));
            values.Add (ParseUtil.toString (new Key[] {Key.B}));
            values.Add (ParseUtil.toString (new Key[] {Key.C}));
            values.Add (ParseUtil.toString (new Key[] {Key.D}));
            values.Add (ParseUtil.toString (new Key[] {Key.E}));
            values.Add (ParseUtil.toString (new Key[] {Key.F}));
            values.Add (ParseUtil.toString (new Key[] {Key.G}));
            values.Add (ParseUtil.toString (new Key[] {Key.H}));
            values.Add (ParseUtil.toString (new Key[] {Key.I}));
            values.Add (ParseUtil.toString (new Key[] {Key.J}));
            values.Add (ParseUtil.toString (new Key[] {Key.K}));
            values.Add (ParseUtil.toString (new Key[] {Key.L}));
            values.Add (ParseUtil.toString (new Key[] {Key.M}));
            values.Add (ParseUtil.toString (new Key[] {Key.N}));
            values.Add (ParseUtil.toString (new Key[] {Key.O}));
            values.Add (ParseUtil.toString (new Key[] {Key.P}));
            values.Add (ParseUtil.toString (new Key[] {Key.Q}));
            values.Add (ParseUtil.toString (new Key[] {Key.R}));
            values.Add (ParseUtil.toString (new Key[] {Key.S}));
            values.Add (ParseUtil.toString (new Key[] {Key.T}));
            values.Add (ParseUtil.toString (new Key[] {Key.U}));
            values.Add (ParseUtil.toString (new Key[] {Key.V}));
            values.Add (ParseUtil.toString (new Key[] {Key.W}));
            values.Add (ParseUtil.toString (new Key[] {Key.X}));
            values.Add (ParseUtil.toString (new Key[] {Key.Y}));
            values.Add (ParseUtil.toString (new Key[] {Key.Z}));
            
            values.Add (ParseUtil.toString (new Key[] {Key.D0}));
            values.Add (ParseUtil.toString (new Key[] {Key.D1}));
            values.Add (ParseUtil.toString (new Key[] {Key.D2}));
            values.Add (ParseUtil.toString (new Key[] {Key.D3}));
            values.Add (ParseUtil.toString (new Key[] {Key.D4}));
            values.Add (ParseUtil.toString (new Key[] {Key.D5}));
            values.Add (ParseUtil.toString (new Key[] {Key.D6}));
            values.Add (ParseUtil.toString (new Key[] {Key.D7}));
            values.Add (ParseUtil.toString (new Key[] {Key.D8}));
            values.Add (ParseUtil.toString (new Key[] {Key.D9}));
            
            values.Add (ParseUtil.toString (new Key[] {Key.NumPad0}));
            values.Add (ParseUtil.toString (new Key[] {Key.NumPad1}));
            values.Add (ParseUtil.toString (new Key[] {Key.NumPad2}));
            values.Add (ParseUtil.toString (new Key[] {Key.NumPad3}));
            values.Add (ParseUtil.toString (new Key[] {Key.NumPad4}));
            values.Add (ParseUtil.toString (new Key[] {Key.NumPad5}));
            values.Add (ParseUtil.toString (new Key[] {Key.NumPad6}));
            values.Add (ParseUtil.toString (new Key[] {Key.NumPad7}));
            values.Add (ParseUtil.toString (new Key[] {Key.NumPad8}));
            values.Add (ParseUtil.toString (new Key[] {Key.NumPad9}));
            
            VALID_KEYS = values;
        }
    }
}
