/*
 * Reads the oldest saved layout of an experiment setup so it can be updated: a top-level record
 * with revision numbers and a list of node-to-node connections. The type is only read and never
 * written, because serializing it trips an assertion.
 */
using core.project;
using core.project.update;
using core.util;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace core.project.update {
    [DataContract(Name = "Connection", Namespace = "braralio")]
    public class ConnectionV0 {
        /// <summary>
        /// Each connection names a source node, the signal index it leaves from and a target node.
        /// </summary>
        [DataMember(Name = "FromNode")]
        public long fromNode { get; private set; }
        [DataMember(Name = "FromSignal")]
        public int fromSignal { get; private set; }
        [DataMember(Name = "ToNode")]
        public long toNode { get; private set; }
    }
}

namespace core.project.update {
    [DataContract(Name = "ELTopLevel", Namespace = "braralio")]
    [KnownType(typeof(ConnectionV0))]
    public class ExperimentSetupV0 {
        [DataMember(Name = "SerializedRevision", IsRequired = true)]
        private int _serializedRevision;

        [DataMember(Name = "DeserializingMinRevision", IsRequired = true)]
        private int _deserializingMinRevision;

        /// <summary>
        /// This is true only when the stored data had a Connections entry, because the list stays
        /// null otherwise.
        /// </summary>
        public bool hasUpdate { get { return _connections != null; } }

        public IReadOnlyList<ConnectionV0> connections {
            // Check hasUpdate first, because this getter dereferences a list that is null when no
            // connections were stored.
            get { return _connections.AsReadOnly(); }
        }

        [DataMember(Name = "Connections", Order = 2)]
        private List<ConnectionV0> _connections;

        /// <summary>
        /// Any attempt to write this legacy shape hits the assertion before any data is written.
        /// </summary>
        [OnSerializing]
        void beforeSerialization(StreamingContext ctx) {
            Assert.fail("Forbidden to serialize a legacy version of this object, please serialize ExperimentSetup");
        }
    }
}
