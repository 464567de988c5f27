/*
 * Keeps a history of experiment snapshots, each mapping node ids to node version numbers, where a
 * trailing null entry marks an open version still being edited. freeze asks every node to freeze,
 * opens a new slot if any node reports a change, and then fills that open slot.
 */
using System.Runtime.Serialization;
using System.Collections.Generic;

using core.util;

namespace core.project {

[DataContract(Namespace="braralio")]
public class ExperimentVersion {

    // [DataMember] versionMap : { expNodeVersion :: expNodeID -> versionNr::int } map
    [DataMember(Name="VersionsMap")] private List<Dictionary<System.Guid, int>> versionMap;

    /// <summary>
    /// init always adds one entry, so Count is at least 1 unless deserialized data replaces the
    /// list.
    /// </summary>
    public bool isTouched {
        get {
            Assert.assert(((1 <= this.versionMap.Count)), "ExperimentVersion::isTouched  (1 <= versionMap.Count)", "core/project/ExperimentVersion.scala", "isTouched", 31);
            int last_index = this.versionMap.Count - 1;

            return this.versionMap[last_index] == null;
        }
    }

    public bool isFrozen {
        get {
            return !isTouched;
        }
    }

    /// <summary>
    /// With [map0, map1] (frozen) this gives 1; with [map0, null] it gives 0, skipping the open
    /// slot.
    /// </summary>
    public int latestVersionID {
        get {
            return isFrozen ? this.versionMap.Count - 1 : this.versionMap.Count - 2;
        }
    }

    public ExperimentVersion() {
        this.init();
    }

    /// <summary>
    /// DataContract deserialization skips the constructor, so this seeds the list before the stored
    /// member overwrites it.
    /// </summary>
    [OnDeserializing]
    private void expClasDeserialized(StreamingContext context) {
        this.init();
    }

    private void init() {
        this.versionMap = new List<Dictionary<System.Guid, int>>();
        this.versionMap.Add(null);
    }
    
    public void touch() {
        if (this.isFrozen) this.versionMap.Add(null);
    }

    public bool freeze(IReadOnlyList<Node> nodes) {
        int last_index = this.versionMap.Count - 1;
        var currentExpVersion = new System.Collections.Generic.Dictionary<System.Guid, int>();

        foreach (var it in nodes) {
            // touch appends only when frozen, so several changed nodes still add a single null
            // slot.
            if (it.freeze(last_index)) touch();
            // Add throws if two nodes share an id.
            currentExpVersion.Add(it.id, it.version);
                
        }

        // Still frozen means no node reported a change, so the previous snapshot is kept and
        // nothing is recorded.
        if (isTouched) {
            this.versionMap[this.versionMap.Count - 1] = currentExpVersion;
            return true;
        }
        
        return false;
    }
        
}
}
