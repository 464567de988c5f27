/*
 * Wraps a string so it can serve as a dictionary key, comparing keys ordinally.
 */
using core.util;
using System.Runtime.Serialization;

namespace core.project {
    [DataContract(Namespace ="braralio")]
    public class StateKey {

        [DataMember(Name = "Key")]
        public string key;

        public override bool Equals(object obj) {
            return obj is StateKey other && string.Equals(key, other.key, System.StringComparison.Ordinal);
        }

        /// <summary>
        /// A null key hashes to 0, and two null keys are equal.
        /// </summary>
        public override int GetHashCode() {
            return key?.GetHashCode() ?? 0;
        }
    }
}
