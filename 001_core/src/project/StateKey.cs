using core.util;
using System.Runtime.Serialization;

namespace core.project {
    [DataContract(Namespace ="braralio")]
    public class StateKey {

        [DataMember(Name = "Key")]
        public string key;
    }
}
