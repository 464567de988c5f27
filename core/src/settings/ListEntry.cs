/*
 * Keeps a list of string options and the index of the chosen one, with -1 meaning nothing is
 * chosen. Both the options and the index are serialized, and each change calls notifyChanged.
 * Setting selection also raises Selected with the newly chosen text. Removing options shifts the
 * index so that it keeps pointing at the same option wherever it can.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using core.util;
using static core.util.TunedInvariant;

namespace core.settings {
    [DataContract (Namespace = "braralio")]
    public class ListEntry: SettingEntry {
        
        public event EventHandler<string> Selected;
        
        [DataMember (Name = "KeyValue")]
        private List<string> keys;
        
        /// <summary>
        /// Holds -1 when nothing is chosen; any other value is a position in keys.
        /// </summary>
        [DataMember (Name = "SelectIndex")]
        private int index = -1;
        
        public IReadOnlyList<string> options {
            get {
                return keys?.AsReadOnly ();
            }
        }
        
        public string selection {
            get {
                Assert.assert ((-1 == index) || ((0 <= index) && (index < keys.Count)));
                
                return (-1 == index)
                        ? null
                        : (keys[index])
                  ;
            }
            
            // Picks the first option equal to the value by ordinal string comparison. A value not
            // in the list gives -1, as does null. Selected then receives the resolved text, which
            // is null when nothing matched.
            set {
                int before = index;
                
                Predicate<string> predicate = new Predicate<string> (
                        (string key) => string.Equals (key, value)
                    );
                
                index = (null == value)
                        ? -1
                        : (keys.FindIndex (predicate))
                  ;
                
                if (index != before) {
                    notifyChanged (this);
                    
                    Selected?.Invoke (this, selection);
                }
            }
        }

        public void SetOptions (IReadOnlyList<string> value) {
            if (!equals (keys, value)) {
                // An empty list yields Math.Min(0, -1) = -1, so nothing is chosen. Any other list
                // selects its first option.
                index = 
                        (null == value)
                        ? -1
                        : (Math.Min (0, value.Count - 1))
                  ;
                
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
            SetOptions (value);
        }
        
        /// <summary>
        /// When there is no list yet, the index becomes 0, so the first added option is chosen even
        /// when selectLatest is false.
        /// </summary>
        public void AddOption (string value, bool selectLatest) {
            if (null == keys) {
                index = 0;
                
                keys = new List<string>();
            }
            
            keys.Add (value);
            
            if (selectLatest) {
                index = (keys.Count - 1);
            }
            
            notifyChanged (this);
        }
        
        public void remove (string value, bool selectLatest) {
            int selection;
            
            Predicate<string> predicate = new Predicate<string> (
                    (string key) => string.Equals (key, value)
                );
            
            if (null == keys) {
                return;
            }
            
            bool changed = false;
            
            // Scans from the end so that removals never shift positions still to be checked. Each
            // match is removed, and the search resumes one slot lower.
            for (selection = (keys.Count - 1); (0 <= selection) && (-1 != (selection = keys.FindLastIndex (selection, predicate)));) {
                // A match before the chosen option moves the choice down one slot. Removing the
                // chosen option moves the choice to the option before it when selectLatest is set,
                // or clears it otherwise. For example, with options [a,b,c] and b chosen (index
                // 1), removing b with selectLatest leaves index 0, pointing at a.
                if (selection < index) {
                    index--;
                }
                else if ((selection == index) && selectLatest) {
                    index--;
                }
                else if (selection == index) {
                    index = -1;
                }
                
                keys.RemoveAt (selection--);
                
                changed = true;
            }
            
            if (changed) {
                notifyChanged (this);
            }
        }
    }
}
