/*
 * Abstract base for a named state value tied to a StateKey. Subclasses supply the value text,
 * comparison and cloning. The KnownType list lets the data contract serializer handle the listed
 * subclasses.
 */
using core.util;
using System.Runtime.Serialization;

namespace core.project {
    [DataContract(Namespace = "braralio")]
    [KnownType(typeof(StateKey))]
    [KnownType(typeof(StateVariableNumeric))]
    [KnownType(typeof(StateVariableString))]
    [KnownType(typeof(StateVariablePoint))]
    public abstract class StateVariable {

        [DataMember(Name = "Name")]
        public string name { get; private set; }
        [DataMember(Name = "Key")]
        public StateKey key { get; private set; }
        public abstract string valueString { get; }
        /// <summary>
        /// The setters are private, so only this constructor and deserialization assign name and
        /// key.
        /// </summary>
        protected StateVariable(StateKey key, string name) {
            this.key = key;
            this.name = name;
        }

        public abstract bool isComparableTo(StateVariable other);
        public abstract int? compare(StateVariable other);
        public abstract StateVariable clone();
    }
}
