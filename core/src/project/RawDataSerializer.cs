/*
 * Reads and writes a recording's rawdata.csv, a semicolon-separated file that holds gaze samples
 * and event samples in one time-ordered stream. reWriteRawData writes the header and then merges
 * the recording's node list and sample list by timestamp, passing each row to one of the
 * writeRawData overloads. loadRawData reads the header to find the revision, which stays 0 when
 * the header is absent. It then sends each row by its second cell: "gaze" rows become GazeSamples
 * and all other rows become EventSamples. Missing coordinates are written as empty cells and read
 * back as double.MinValue.
 */
namespace core.project {
    using System;
    using System.Globalization;
    using System.IO;
    using core.sensors;
    using core.util;
    using core.vecmath;
    using eyelogic;
    using Exception = System.Exception;
    using File = System.IO.File;

public class RawDataSerializer {
    /// <summary>
    /// Revision written into the header. loadRawData returns true only when a file's revision is at
    /// least this value.
    /// </summary>
    private const int RawDataRevision = 1;

    public static void writeRawDataHeader(StreamWriter file) {
        Assert.assert(file != null);
        // The second header row puts "revision" in cell 4 and the number in cell 5, which is where
        // loadRawData looks for them.
        file.WriteLine("original_millis;nodeType;nodeId;nodeVersion;atomId;atomName;atomValue");
        file.WriteLine(string.Format(";header;;;revision;{0}", RawDataRevision));
    }
    
    /// <summary>
    /// The row starts with timestamp, "gaze" and index, then three empty cells, so porFiltered
    /// lands in cells 6 and 7. That is why revision 1 files are read with an offset of 2 over the
    /// legacy layout.
    /// </summary>
    public static void writeRawData(StreamWriter file, eyelogic.GazeSample sample) {
        var rawdata = string.Format("{0};gaze;{1};;;;", sample.timestampMicroSec, sample.index);

        rawdata += _raw(sample.porFiltered);
        rawdata += _raw(sample.porRaw);

        rawdata += _raw(sample.porLeft);
        rawdata += _raw(sample.eyePositionLeft);
        rawdata += _raw(sample.pupilRadiusLeft);
        
        rawdata += _raw(sample.porRight);
        rawdata += _raw(sample.eyePositionRight);
        rawdata += _raw(sample.pupilRadiusRight);

        Assert.assert(file != null);
        file.WriteLine(rawdata);
    }
    
    /// <summary>
    /// Writes timestamp, type (with "_internal" appended for internal events), node id, node
    /// version, key and value, then a trailing empty cell. _loadRev1Event reads these six cells
    /// back in the same order.
    /// </summary>
    public static void writeRawData(StreamWriter file, EventSample node) {
        Assert.assert(file != null);
        Assert.assert(node.typeIdentifier.Length != 0);

        file.Write(string.Format("{0};", (long)node.timestamp));
        file.Write(string.Concat(node.typeIdentifier, node.isInternal ? "_internal" : string.Empty, ";"));
        file.Write(string.Format("{0};{1};", node.nodeID, node.nodeVersion));
        file.Write(string.Concat(node.key, ";", node.value, string.Empty));
        file.WriteLine(";");
    }

    /// <summary>
    /// Replaces rawdata.csv with a two-way merge of nodes and samples in ascending time order. An
    /// exhausted list reports TimePointUS.MAX_VALUE, so the other list drains until both are done.
    /// </summary>
    public static void reWriteRawData(Recording recording, ExperimentSetup experiment, DirectoryInfo recordingDir) {
        using (var file = File.CreateText(Path.Combine(recordingDir.FullName, "rawdata.csv"))) {
            DataEL data = recording.eyeTrackingData;
            TimePointUS nodesTime = TimePointUS.MAX_VALUE;
            TimePointUS samplesTime = TimePointUS.MAX_VALUE;
            int nodesIndex = 0;
            int samplesIndex = 0;
            writeRawDataHeader(file);
            for( ; nodesIndex < data.nodes.Count || samplesIndex < data.samples.Count;) {
                nodesTime = nodesIndex < data.nodes.Count ? data.nodes[nodesIndex].timestamp : TimePointUS.MAX_VALUE;
                samplesTime = samplesIndex < data.samples.Count ? new TimePointUS(data.samples[samplesIndex].timestampMicroSec) : TimePointUS.MAX_VALUE;
                // Holds only while no real timestamp equals MAX_VALUE, since at least one list
                // still has an entry here.
                Assert.assert(nodesTime < TimePointUS.MAX_VALUE || samplesTime < TimePointUS.MAX_VALUE);

                // The comparison is strict, so on equal times the gaze sample goes first. For
                // example, a node and a sample both at 100 are written as the sample and then the
                // node.
                if (nodesTime < samplesTime) {
                    Assert.assert(nodesIndex < data.nodes.Count);
                    writeRawData(file, data.nodes[nodesIndex]);
                    nodesIndex++;
                } else {
                    Assert.assert(samplesTime <= nodesTime);
                    Assert.assert(samplesIndex < data.samples.Count);
                    writeRawData(file, data.samples[samplesIndex]);
                    samplesIndex++;
                }
            }
        }
    }

    /// <summary>
    /// Only revisions 0 and 1 are known; any other revision throws.
    /// </summary>
    private static EventSample _load(string[] cells, int revision, ExperimentSetup experiment) {
        if (revision == 0) {
            return _loadLegacyEvent(cells, experiment);
        }
        if (revision == 1) {
            return _loadRev1Event(cells, experiment);
        }
        throw new InvalidOperationException();
    }

    /// <summary>
    /// In legacy rows, cell 2 holds the node id in hexadecimal. The node is looked up in the
    /// experiment to supply its id, version and name. Any parse or lookup failure is turned into
    /// the generic parser error.
    /// </summary>
    private static EventSample _loadLegacyEvent(string[] cells, ExperimentSetup experiment) {            
        EventSample result;
        try {
            var timestampMicroSec = new TimePointUS(long.Parse(cells[0]));
            var nodeid = Convert.ToInt32(cells[2], 16);
            Node node = experiment.getNode(nodeid);
            result = EventSample.Load(timestampMicroSec, cells[1], node.id, node.version, node.name);
        }
        catch {
            throw new Exception(Tx.t["file content parser error"]);
        }
        return result;
    }

    /// <summary>
    /// In revision 1 rows, cell 2 is a Guid and cell 3 the node version. A type such as
    /// "x_internal" is stored as "x" with isInternal set, which reverses the suffix added by
    /// writeRawData.
    /// </summary>
    private static EventSample _loadRev1Event(string[] cells, ExperimentSetup experiment) {
        EventSample result;
        try {
            var timestamp = new TimePointUS(long.Parse(cells[0]));
            var type = cells[1];
            var nodeid = Guid.Parse(cells[2]);
            int nodeversion = int.Parse(cells[3]);
            var key = cells[4];
            var value = cells[5];
            var isInternal = false;
            if(type.EndsWith("_internal")) {
                isInternal = true;
                type = type.Substring(0, type.Length - "_internal".Length);
            }
            result = EventSample.Load(timestamp, type, nodeid, nodeversion, key, value, isInternal);
        } catch {
            throw new Exception(Tx.t["file content parser error"]);
        }
        return result;
    }

    /// <summary>
    /// Revision 1 rows carry two more empty cells before porFiltered than legacy rows, so field
    /// positions shift by 2.
    /// </summary>
    private static eyelogic.GazeSample _loadRaw(string[] cells, int version) {
        Assert.assert("gaze".Equals(cells[1]));
        if (version == 0) {
            return _loadRawSample(cells, 0);
        }
        if (version == 1) {
            return _loadRawSample(cells, 2);
        }
        throw new InvalidOperationException();
    }

    /// <summary>
    /// Positions are the legacy ones plus offset. For example, in revision 1, porRight is read from
    /// cells 14+2=16 and 17. A row that is too short or has bad numbers throws, and the error is
    /// rethrown as a parser error.
    /// </summary>
    private static eyelogic.GazeSample _loadRawSample(string[] cells, int offset) {
        eyelogic.GazeSample result;
        try {
            eyelogic.GazeSample sample = new eyelogic.GazeSample();
            sample.timestampMicroSec = long.Parse(cells[0]);
            sample.index = int.Parse(cells[2]);
            sample.porFiltered = _parsePoint(cells, 4 + offset);
            sample.porRaw = _parsePoint(cells, 6 + offset);
            sample.porLeft = _parsePoint(cells, 8 + offset);
            sample.eyePositionLeft = _parsePoint3(cells, 10 + offset);
            sample.pupilRadiusLeft = _parseDouble(cells, 13 + offset);
            sample.porRight = _parsePoint(cells, 14 + offset);
            sample.eyePositionRight = _parsePoint3(cells, 16 + offset);
            sample.pupilRadiusRight = _parseDouble(cells, 19 + offset);
            result = sample;
        } catch {
            throw new Exception(Tx.t[Tx.t["file content parser error"]]);
        }
        return result;
    }
    
    /// <summary>
    /// Appends the parsed rows to the recording's existing sample and node lists. The return value
    /// is false for legacy files and true for revision 1 or later.
    /// </summary>
    public static bool loadRawData(Recording recording, ExperimentSetup experiment, DirectoryInfo recordingDir) {
        var rawdata = Path.Combine(recordingDir.FullName, "rawdata.csv");
        var revision = 0;
        using (var file = new StreamReader(File.Open(rawdata, FileMode.Open))) {
            var split = file.ReadLine().Split(';');
            if (split.Length <= 2) {
                throw new Exception(Tx.t["parsing error, node data item is too short to be legit"]);
            }
            // When the first row is the column-name header, the next row must carry the revision.
            // Otherwise the revision stays 0 and the first row is not parsed as data.
            if ("nodeType".Equals(split[1])) {
                split = file.ReadLine().Split(';');
                if (!"revision".Equals(split[4])) {
                    throw new Exception(Tx.t["parsing error, raw data revision is missing"]);
                }
                revision = int.Parse(split[5]);
            }

            var line = file.ReadLine();
            while (line != null) {
                split = line.Split(';');
                // The next line is read before the current one is handled, so the loop condition
                // sees null right after the last row.
                line = file.ReadLine();
                // Rows with fewer than three cells throw. This includes an empty line, which
                // splits into one cell.
                if (split.Length <= 2) {
                    throw new Exception(Tx.t["parsing error, node data item is too short to be legit"]);
                } else if ("gaze".Equals(split[1])) {
                    var gazeSample = _loadRaw(split, revision);
                    recording.eyeTrackingData.samples.Add(gazeSample);
                } else {
                    var eventSample = _load(split, revision, experiment);
                    recording.eyeTrackingData.nodes.Add(eventSample);
                }
            }
        }
        return RawDataRevision <= revision;
    }

    /// <summary>
    /// double.MinValue marks a missing value and becomes an empty cell. InvariantCulture keeps the
    /// number format the same as the parse side, whatever culture the machine uses.
    /// </summary>
    private static string _raw(double a) {
        return (a == double.MinValue) ? ";" : string.Format(CultureInfo.InvariantCulture, "{0};", a);
    }

    private static string _raw(eyelogic.Point2d a) {
        // If either coordinate is missing, both cells are left empty.
        return (!((a.x == double.MinValue) || (a.y == double.MinValue))) ? string.Format(CultureInfo.InvariantCulture, "{0};{1};", a.x, a.y) : ";;";
    }

    private static string _raw(eyelogic.Point3d a) {
        return (!((a.x == double.MinValue) || ((a.y == double.MinValue) || (a.z == double.MinValue)))) ? string.Format(CultureInfo.InvariantCulture, "{0};{1};{2};", a.x, a.y, a.z) : ";;;";
    }

    private static double _parseDouble(string[] a, int b) {
        // Reverses _raw: an empty cell gives double.MinValue. Text that does not parse throws, and
        // _loadRawSample catches it.
        return !string.IsNullOrEmpty(a[b]) ? double.Parse(a[b], CultureInfo.InvariantCulture) : double.MinValue;
    }

    private static eyelogic.Point2d _parsePoint(string[] a, int b) {
        // Both cells must be non-empty; otherwise both coordinates become double.MinValue.
        return !string.IsNullOrEmpty(a[b]) && !string.IsNullOrEmpty(a[b + 1]) ? new eyelogic.Point2d(double.Parse(a[b], CultureInfo.InvariantCulture), double.Parse(a[b + 1], CultureInfo.InvariantCulture)) : new eyelogic.Point2d(double.MinValue, double.MinValue);
    }

    private static eyelogic.Point3d _parsePoint3(string[] a, int b) {
        // All three cells must be non-empty; otherwise every coordinate becomes double.MinValue.
        return !string.IsNullOrEmpty(a[b]) && !string.IsNullOrEmpty(a[b + 1]) && !string.IsNullOrEmpty(a[b + 2]) ? new eyelogic.Point3d(double.Parse(a[b], CultureInfo.InvariantCulture), double.Parse(a[b + 1], CultureInfo.InvariantCulture), double.Parse(a[b + 2], CultureInfo.InvariantCulture)) : new eyelogic.Point3d(double.MinValue, double.MinValue, double.MinValue);
    }
}
}
