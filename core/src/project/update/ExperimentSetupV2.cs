using core.project;
using core.project.update;
using core.sensors;
using core.util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace core.project.update {
    [DataContract(Name = "ELTopLevel", Namespace = "braralio")]
    [KnownType(typeof(Node))]
    [KnownType(typeof(NodeStart))]
    [KnownType(typeof(NodeEnd))]
    [KnownType(typeof(NodeRandomizer))]
    [KnownType(typeof(NodeStimulus))]
    [KnownType(typeof(VersionedNodeStimulus))]
    [KnownType(typeof(NodeETCalibration))]
    [KnownType(typeof(Connection))]
    // Added:
    // - node: version
    // - experiment: frozen
    public class ExperimentSetupV2 {
        [DataMember(Name = "SerializedRevision", IsRequired = true)]
        private int _serializedRevision;

        [DataMember(Name = "DeserializingMinRevision", IsRequired = true)]
        private int _deserializingMinRevision;

        [DataMember(Name = "GUID", IsRequired = true)]
        public Guid guid { get; private set; }

        [DataMember(Name = "Nodes", IsRequired = true, Order = 2)]
        public List<Node> nodes { get; private set; }

        [DataMember(Name = "ConnectionsV2", Order = 2)]
        public List<Connection> connections { get; private set; }

        [DataMember(Name = "ExperimentVersion", IsRequired = true)]
        public int version { get; private set; }

        [DataMember(Name = "StatusFrozen")]
        public bool frozen { get; private set; }

        // This is based on SensorManager and therefore cannot be serialized
        // directly any longer. SensorManager doesn't do any magic, but is used
        // by default in most places, so splitting the GUID from the sensor
        // object is simpler.
        public List<Sensor> usedSensors { get; private set; }
        [DataMember(Name = "UsedSensors")]
        private List<Guid> _usedSensors;
        [OnDeserialized]
        void afterDeserialization(StreamingContext ctx) {
            usedSensors = new List<Sensor>();
            foreach (Guid id in _usedSensors) {
                usedSensors.Add(SensorManager.getSensor(id));
            }
            _usedSensors = null;
        }
    }
}
