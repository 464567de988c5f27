using core.util;
using core.diagnostics;
using System;
using System.IO;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;
using System.Runtime.Serialization;
using core.sensors;
using core.system;

namespace core.project {
    [DataContract(Name = "ELTopLevel", Namespace = "braralio")]
    [KnownType(typeof(Node))]
    [KnownType(typeof(NodeStart))]
    [KnownType(typeof(NodeEnd))]
    [KnownType(typeof(NodeRandomizer))]
    [KnownType(typeof(NodeStimulus))]
    [KnownType(typeof(VersionedNodeStimulus))]
    [KnownType(typeof(NodeETCalibration))]
    [KnownType(typeof(Connection))]
    public class ExperimentSetup {
        public event EventHandler<GraphUpdateArgs> GraphChanged;
        public abstract class GraphUpdateArgs : EventArgs { }
        public class NodeAddedArgs : GraphUpdateArgs {
            public Node node;
        }
        public class NodeDeletedArgs : GraphUpdateArgs {
            public Node node;
        }
        public class ConnectedArgs : GraphUpdateArgs {
            public Connection connection;
        }
        public class ConnectionsDeletedArgs : GraphUpdateArgs {
            public List<Connection> connections;
        }
        public class RandomizerAssignedArgs : GraphUpdateArgs {
            public Node node;
            public NodeRandomizer randomizer;
        }
        public class RandomizerRemovedArgs : GraphUpdateArgs {
            public Node node;
            public NodeRandomizer randomizer;
        }

        public Project project { get; private set; }
        [DataMember(Name = "GUID", IsRequired = true)]
        public Guid guid { get; private set; }
        [DataMember(Name = "ExperimentVersionMap", IsRequired = true)]
        ExperimentVersion versionMap;
        public int version { get { return versionMap.latestVersionID; } }
        string filenameInternal;
        List<Sensor> usedSensors;
        [DataMember(Name = "Nodes", IsRequired = true, Order = 2)]
        List<Node> nodesInternal;
        public IReadOnlyList<Node> nodes { get { return nodesInternal.AsReadOnly(); } }
        List<Node> delayedNodeDeletes;
        [DataMember(Name = "ConnectionsV2", Order = 2)]
        List<Connection> connectionsInternal;
        public IReadOnlyList<Connection> connections { get { return connectionsInternal.AsReadOnly(); } }
        static readonly int serializerSchemaVersion = 3;
        // Magic id at the start of legacy (version 0) binary setup.cns files; its value is not part of this code base.
        public const string FILE_ID = "info.experiment.FILE_ID";
        [DataMember(Name = "SerializedRevision", IsRequired = true)]
        int serializedWithRevision;

        [DataMember(Name = "DeserializingMinRevision", IsRequired = true)]
        int deserializedWithMinRevision;
        [DataMember(Name = "UsedSensors")]
        List<Guid> usedSensorIdsDeserializationCache;
        public event EventHandler SensorsChanged;
        
        bool touchedInternal = false;

        public ExperimentSetup(Project project, string filename = null) {
            clearForDeserialization();
            this.project = project;
            guid = Guid.NewGuid();
            nodesInternal = new List<Node>();
            connectionsInternal = new List<Connection>();
            usedSensors = new List<Sensor>();
            this.filenameInternal = (filename == null) ? createFilename(0) : filename;
        }
        void clearForDeserialization() {
            guid = Guid.Empty;
            touchedInternal = true;
            versionMap = new ExperimentVersion();
            delayedNodeDeletes = new List<Node>();
        }
        public void finishDelayedNodeDelete() {
            foreach (Node node in delayedNodeDeletes) {
                Assert.assert(!nodesInternal.Contains(node));
                node.clear();
            }
            delayedNodeDeletes.Clear();
        }
        public Node getNode(Guid nodeID) {
            return nodesInternal.Find(a => a.id.Equals(nodeID));
        }

        public Connection getIncomingConnection(Node node) {
            return connectionsInternal.Find(a => a.toNode.Equals(node.id));
        }
        public Connection getOutgoingConnection(Node node) {
            return connectionsInternal.Find(a => a.fromNode.Equals(node.id));
        }

        public void addNode(Node node) {
            nodesInternal.Add(node);
            node.initProject(this.project);
            touch();
            GraphChanged?.Invoke(this, new NodeAddedArgs() { node = node });
            delayedNodeDeletes.Remove(node);
        }

        public void copyNode(Node node, System.Windows.Point initPosition) {
            Assert.assert(!(node is NodeStart), "can't copy a start");
            Assert.assert(!(node is NodeEnd), "can't copy an end");
            var newNode = node.copyAnEquivalentFor(this);
            newNode.renderPosition = initPosition;
            addNode(newNode);
            var copyRandomizer = newNode as NodeRandomizer;
            if (copyRandomizer != null) {
                foreach (var contained in copyRandomizer.containedNodes) {
                    GraphChanged?.Invoke(this, new RandomizerAssignedArgs() { node = getNode(contained), randomizer = copyRandomizer });
                }
            }
            Assert.assert(newNode.associatedRandomizerID == null);
        }

        public void removeNode(Node node) {
            Assert.assert(node != null);
            if (node is NodeStart || node is NodeEnd) {
                Assert.fail("can't remove start");
                return;
            }
            var randomizer = node as NodeRandomizer;
            if (randomizer != null) {
                var copyList = new List<Guid>(randomizer.containedNodes);
                foreach (var nodeID in copyList) {
                    Node containedNode = getNode(nodeID);
                    removeNodeFromRandomizer(containedNode);
                    removeNodeInner(containedNode);
                }
                removeNodeInner(node);
                return;
            }
            removeNodeInner(node);
        }

        void removeNodeInner(Node node) {
            disconnect(node);
            if (node.associatedRandomizerID.HasValue)
                removeNodeFromRandomizer(node);
            nodesInternal.Remove(node);
            delayedNodeDeletes.Add(node);
            touch();
            GraphChanged?.Invoke(this, new NodeDeletedArgs() { node = node });
        }
        public bool assignNodeToRandomizer(Node node, NodeRandomizer randomizer) {
            var oldRandomizerID = node.associatedRandomizerID;
            if (oldRandomizerID.HasValue)
                return false;
            if (node is NodeRandomizer)
                return false;
            if (node is NodeStart)
                return false;
            if (node is NodeEnd)
                return false;
            disconnect(node);
            randomizer.add(node);
            touch();
            GraphChanged?.Invoke(this, new RandomizerAssignedArgs() { node = node, randomizer = randomizer });
            return true;
        }
        public void removeNodeFromRandomizer(Node node) {
            var randomizerID = node.associatedRandomizerID;
            Assert.assert(randomizerID.HasValue);
            var containingNode = getNode(randomizerID.Value);
            Assert.assert(containingNode is NodeRandomizer);
            var containingRandomizer = (NodeRandomizer)containingNode;
            containingRandomizer.remove(node);
            touch();
            GraphChanged?.Invoke(this, new RandomizerRemovedArgs() { node = node, randomizer = containingRandomizer });
        }

        public void connect(Node fromNode, int outSignal, Node toNode) {
            var connection = new Connection(fromNode.id, outSignal, toNode.id);
            connectionsInternal.Add(connection);
            touch();
            GraphChanged?.Invoke(this, new ConnectedArgs() { connection = connection });
        }

        public void disconnect(Connection c) {
            connectionsInternal.Remove(c);
            touch();
            GraphChanged?.Invoke(this, new ConnectionsDeletedArgs() { connections = new List<Connection>() { c } });
        }
        public void disconnect(Node node) {
            var list = connectionsInternal.FindAll(a => a.fromNode == node.id || a.toNode == node.id);
            foreach (var c in list) {
                connectionsInternal.Remove(c);
            }
            touch();
            GraphChanged?.Invoke(this, new ConnectionsDeletedArgs() { connections = list });
        }

        public void disconnect(Node fromNode, Node toNode) {
            var list = connectionsInternal.FindAll(a => a.fromNode == fromNode.id && a.toNode == toNode.id);
            foreach (var c in list) {
                connectionsInternal.Remove(c);
            }
            touch();
            GraphChanged?.Invoke(this, new ConnectionsDeletedArgs() { connections = list });
        }

        public bool touched { get { return touchedInternal; } }
        public void touch() {
            versionMap.touch();
            touchedInternal = true;
        }

        /// <returns> true if frozen, false if already frozen</returns>
        public bool freezeVersion() {
            if (versionMap.freeze(nodes)) {
                touchedInternal = true;
                return true;
            }
            return false;
        }

        public int getNumUsedSensors() {
            return usedSensors.Count;
        }
        public Sensor getUsedSensor(int i) {
            Assert.assert(i < usedSensors.Count);

            return usedSensors[i];
        }
        public Sensor getSensorInUse(Guid guid) {
            return usedSensors.Find(a => a.GetGuid().Equals(guid));
        }
        public void addSensor(Sensor sensor) {
            if (usedSensors.Contains(sensor))
                return;
            usedSensors.Add(sensor);
            touch();
            SensorsChanged?.Invoke(this, new EventArgs());
        }
        public void removeSensor(Sensor sensor) {
            removeSensor(sensor.GetGuid());
        }
        public void removeSensor(Guid guid) {
            if (usedSensors.Remove(usedSensors.Find(a => a.GetGuid().Equals(guid))))
                touch();
            SensorsChanged?.Invoke(this, new EventArgs());
        }
        public void removeSensor(string name) {
            if (usedSensors.Remove(usedSensors.Find(a => (a.GetName().Equals(name)))))
                touch();
            SensorsChanged?.Invoke(this, new EventArgs());
        }
        public bool isUsingSensor(Sensor sensor) {
            return isUsingSensor(sensor.GetGuid());
        }
        public bool isUsingSensor(Guid guid) {
            bool isUsing = false;
            foreach (Sensor sensor in usedSensors)
                if (sensor.GetGuid().Equals(guid))
                    isUsing = true;
            return isUsing;
        }
        public static string convertDirNameToFileName(string dirname, int version) {
            string fixedCode = createFilename(version);
            string convertedFilename = dirname[0..6] + fixedCode[6..];

            return convertedFilename;
        }

        static string createFilename(int version) {
            return DateTime.Now.ToString("yy-MM-dd-", CultureInfo.InvariantCulture) + version + ".ExperimentSetupV3.magisch";
        }

        [OnSerializing]
        void onSerializing(StreamingContext c) {
            serializedWithRevision = ProductInfo.revision;
            deserializedWithMinRevision = serializerSchemaVersion;
            Sensor tempSensor;
            usedSensorIdsDeserializationCache = new List<Guid>();
            for (int i = 0; i < usedSensors.Count; i++) {
                tempSensor = usedSensors[i];
                usedSensorIdsDeserializationCache.Add(tempSensor.GetGuid());
            }
        }

        public void serialize(bool forceRewrite = false) {
            if (!touchedInternal && !forceRewrite)
                return;
            string exSetupPath = Serializer.getExperimentsPath(this.project);
            string filePath = Path.Combine(exSetupPath, filenameInternal);
            DataContractSerializer serializer = new DataContractSerializer(typeof(ExperimentSetup));
#if CORE64
            XmlWriterSettings settings = new() {
#else
            XmlWriterSettings settings = new XmlWriterSettings {
#endif
                Indent = true,
                Encoding = Encoding.UTF8
            };

            try {
                System.IO.Directory.CreateDirectory(exSetupPath);
                using (XmlWriter writer = XmlWriter.Create(filePath, settings)) {
                    serializer.WriteObject(writer, this);
                }
                touchedInternal = false;
            } catch (Exception e) {
                touchedInternal = true;
                Logging.error(this, LogTag.FS, e.Message);
            } finally {
                usedSensorIdsDeserializationCache = null;
            }
        }

        [OnDeserializing]
        void onDeserializing(StreamingContext c) {
            clearForDeserialization();
            usedSensorIdsDeserializationCache = new List<Guid>();
        }
        [OnDeserialized]
        void onDeserialized(StreamingContext c) {
            touchedInternal = false;
            usedSensors = new List<Sensor>();
            for (int i = 0; i < usedSensorIdsDeserializationCache.Count; i++) {
                usedSensors.Add(SensorManager.getSensor(usedSensorIdsDeserializationCache[i]));
            }
            usedSensorIdsDeserializationCache = null;
        }

        public static ExperimentSetup deserialize(Project parentProject, FileInfo file) {
            var bytes = File.ReadAllBytes(file.FullName);
            using (var schemaStream = new MemoryStream(bytes)) { 
                var schemaInfo = (SchemaInfo)new DataContractSerializer(typeof(SchemaInfo)).ReadObject(schemaStream);
                Assert.assert(0 <= schemaInfo.deserializingSchemaRevision);
                Assert.assert(schemaInfo.deserializingSchemaRevision <= serializerSchemaVersion);
                var schemaRevision = schemaInfo.deserializingSchemaRevision;

                switch ((int)schemaRevision) {
                    case 0:
                        return deserializeV0(parentProject, file, bytes);
                    case 1:
                    case 2:
                        return deserializeV2(parentProject, file, bytes);
                    case 3:
                        return deserializeV3(parentProject, file, bytes);
                    default:
                        throw new SerializeDeserializeFileNameMismatchException();
                }
            }
        }
        void initProject(Project parentProject, FileInfo file) {
            this.project = parentProject;
            filenameInternal = file.Name;
            foreach (Node n in nodes) {
                n.initProject(parentProject);
                if (!n.isCurrentSchema)
                    touchedInternal = true;
            }
        }
        static ExperimentSetup deserializeV0(Project parentProject, FileInfo file, byte[] bytes) {
            ExperimentSetup expSetup = null;
            core.project.update.ExperimentSetupV0 oldNodes = null;
            using (var stream = new MemoryStream(bytes)) { 
                expSetup = (ExperimentSetup)new DataContractSerializer(typeof(ExperimentSetup)).ReadObject(stream);
            }
            using (var stream = new MemoryStream(bytes)) {
                oldNodes = (core.project.update.ExperimentSetupV0)new DataContractSerializer(typeof(core.project.update.ExperimentSetupV0)).ReadObject(stream);
            }
            expSetup.initProject(parentProject, file);
            expSetup.updateFromV0(oldNodes);
            expSetup.touch();
            return expSetup;
        }
        static ExperimentSetup deserializeV2(Project parentProject, FileInfo file, byte[] bytes) {
            core.project.update.ExperimentSetupV2 v2;
            using (var stream = new MemoryStream(bytes)) {
                v2 = (core.project.update.ExperimentSetupV2)new DataContractSerializer(typeof(core.project.update.ExperimentSetupV2)).ReadObject(stream);
            }
            ExperimentSetup result = new ExperimentSetup(parentProject);
            result.updateFromV2(v2);
            result.initProject(parentProject, file);
            if (v2.frozen)
                Assert.assert(result.freezeVersion(), "uh?");
            result.touchedInternal = true;
            return result;
        }
        static ExperimentSetup deserializeV3(Project parentProject, FileInfo file, byte[] bytes) {
            ExperimentSetup newNodes;
            using (var stream = new MemoryStream(bytes)) {
                newNodes = (ExperimentSetup)new DataContractSerializer(typeof(ExperimentSetup)).ReadObject(stream);
            }
            newNodes.initProject(parentProject, file);
            return newNodes;
        }

        public Node getNode(long intID) {
            return nodesInternal.Find(a => a.intID == intID);
        }


        bool updateFromV0(core.project.update.ExperimentSetupV0 oldNodes) {
            Dictionary<Guid, NodeRandomizer> randomizersByID = new Dictionary<Guid, NodeRandomizer>();
            Dictionary<Guid, bool> isEmpty = new Dictionary<Guid, bool>();
            bool changed = false;
            int i = 0;
            // start by adding the randomizers
            while (i < nodesInternal.Count) {
                if (nodesInternal[i] is NodeRandomizer) {
                    // cast to new randomizer
                    var randomizer = (NodeRandomizer)nodesInternal[i];
                    randomizersByID.Add(randomizer.id, randomizer);
                    isEmpty.Add(randomizer.id, randomizer.containedNodes.Count == 0);
                }
                i = i + 1;
            }

            // then add the other nodes to the belonging randomizers
            i = 0;
            while (i < nodesInternal.Count) {
                if (nodesInternal[i] is NodeStimulus)
                    throw new LogicException(Tx.t["ExperimentSetup.V0 serializer not corresponding to deserialization xml"]);
                var parent = nodesInternal[i].associatedRandomizerID;
                if (parent.HasValue && isEmpty[parent.Value]) {
                    changed = true;
                    randomizersByID[parent.Value].remove(nodesInternal[i]);
                    randomizersByID[parent.Value].add(nodesInternal[i]);
                }
                i = i + 1;
            }

            if (oldNodes.hasUpdate) {
                connectionsInternal = new List<Connection>();
                foreach (var connection in oldNodes.connections) {
                    var from = getNode(connection.fromNode);
                    var to = getNode(connection.toNode);
                    connect(from, connection.fromSignal, to);
                }
                changed = true;
            }

            if (changed) {
                touch();
                freezeVersion();
                this.project.resources.setCurrentReadonly();
            }
            Assert.assert(connectionsInternal != null);
            return changed;
        }
        void updateFromV2(core.project.update.ExperimentSetupV2 v2) {
            nodesInternal = v2.nodes;
            connectionsInternal = v2.connections;
            usedSensors = v2.usedSensors;
            guid = v2.guid;
            touchedInternal = true;
        }
    }
}
