/*
 * Saves a recording's metadata, events and optional eye-tracking, fixation and LSL blocks to a
 * binary file in its own directory, and loads every recording directory of a project back from
 * such files. A leading header string picks the reader. Recordings in the legacy layout are read
 * through a separate path and then written back in the current layout, so they are converted as
 * they load. The field order in writeRecording must match loadRecording exactly, because the
 * stream carries no field tags. A per-recording serialized flag stops needless rewrites.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using core.diagnostics;
using core.eventdetection;
using core.sensors;
using core.util;
using core.vecmath;

namespace core.project {
    /// <summary>
    /// Stateless helpers. Every method takes the recording, stream or project it works on as an
    /// argument.
    /// </summary>
    public static class RecordingSerialization {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void saveRecording(Recording recording, string projectsRecordingsPath) {
            RandomState state = new RandomState(1404175195u);
            Assert.assert(recording != null, Module1.we<string>(492793754 ^ (int)state.ctc(5, 3400270682u)), Module1.ResolveA<string>(1738249061 ^ (int)state.ctc(1, 653775246u)), Module1.wa<string>(642032456 ^ (int)state.ctc(0, 3133828849u)), 31);
            // The flag is set only after a complete write, and loadMetaInfo sets it for
            // current-format files. Repeated saves and loads of already converted recordings
            // therefore write nothing.
            if (recording.isSerialized) {
                return;
            }
            state = new RandomState(861809811u);
            string path = Path.Combine(projectsRecordingsPath, recording.directory);
            // If the directory cannot be created, the method returns without writing and without
            // setting the flag, so a later save tries again.
            if (!Directory.CreateDirectory(path).Exists) {
                return;
            }
            // The using block disposes the writer, and with it the file stream, before the flag is
            // set. If writeRecording throws, the recording stays unserialized.
            using (BinaryWriter binaryWriter = new BinaryWriter(File.Create(Path.Combine(path, Module1.wg<string>(-1161057120 ^ (int)state.ctc(2, 2553711989u)))))) {
                writeRecording(recording, binaryWriter);
            }
            // Reached only after the stream has been closed without an exception.
            recording.setSerialized();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void writeRecording(Recording recording, BinaryWriter writer) {
            RandomState state = new RandomState(1392962938u);
            // loadMetaInfo reads this leading string and checks its contents to choose between the
            // current and legacy readers.
            writer.Write(Module1.wa<string>(218111559 ^ (int)state.ctc(0, 3130845805u)));
            writer.Write(recording.Name);
            writer.Write(recording.recordDate.Ticks);
            writer.Write(recording.duration.Ticks);
            writer.Write(recording.version);
            // The count comes before the events so that the reader knows how many event records to
            // read.
            writer.Write(recording.events.Count);

            state = new RandomState(1417327966u);
            foreach (EventSample eventSample in recording.events) {
                // Written as a 64-bit value. The reader rebuilds it with new
                // TimePointUS(ReadInt64()).
                writer.Write((long)eventSample.timestamp);
                writer.Write(eventSample.typeIdentifier);
                // The node id is stored as text. loadRecording parses it with Guid.TryParse and
                // rejects the whole file if parsing fails.
                writer.Write(eventSample.nodeID.ToString(Module1.wc<string>(332690346 ^ (int)state.ctc(10, 0u))));
                writer.Write(eventSample.nodeVersion);
                writer.Write(eventSample.key);
                writer.Write(eventSample.value);
                writer.Write(eventSample.isInternal);
            }

            DataEL eyeTrackingData = recording.eyeTrackingData;
            // Presence flag: when it is false, nothing else of this block is written, and
            // loadEyeTrackingData returns null after reading only this bool.
            writer.Write(eyeTrackingData != null);
            if (eyeTrackingData != null) {
                writer.Write(eyeTrackingData.frameRate);
                // Position, up, right, physical size and resolution follow in the exact order in
                // which loadEyeTrackingData reads its fourteen values after the frame rate.
                writer.Write(eyeTrackingData.stimulusPlane.position.x);
                writer.Write(eyeTrackingData.stimulusPlane.position.y);
                writer.Write(eyeTrackingData.stimulusPlane.position.z);
                writer.Write(eyeTrackingData.stimulusPlane.up.x);
                writer.Write(eyeTrackingData.stimulusPlane.up.y);
                writer.Write(eyeTrackingData.stimulusPlane.up.z);
                writer.Write(eyeTrackingData.stimulusPlane.right.x);
                writer.Write(eyeTrackingData.stimulusPlane.right.y);
                writer.Write(eyeTrackingData.stimulusPlane.right.z);
                writer.Write(eyeTrackingData.stimulusPlane.physicalSizeMM.x);
                writer.Write(eyeTrackingData.stimulusPlane.physicalSizeMM.y);
                writer.Write(eyeTrackingData.stimulusPlane.resolutionX);
                writer.Write(eyeTrackingData.stimulusPlane.resolutionY);
            }

            ETPreprocessedData preprocessedData = recording.preprocessedData;
            writer.Write(preprocessedData != null);
            if (preprocessedData != null) {
                List<Fixation> fixations = preprocessedData.getFixations();
                // Each fixation takes two coordinates and then two 64-bit times, matching
                // loadPreprocessedData.
                writer.Write(fixations.Count);
                foreach (Fixation fixation in fixations) {
                    writer.Write(fixation.pos.x);
                    writer.Write(fixation.pos.y);
                    writer.Write((long)fixation.tStartUS);
                    writer.Write((long)fixation.tEndUS);
                }
            }

            DataLSL lslData = recording.lslData;
            // The LSL block is last in the stream. loadLslData treats a stream that ends before
            // this flag as "no LSL data".
            writer.Write(lslData != null);
            if (lslData != null) {
                writer.Write(lslData.channels);
                writer.Write(lslData.samplingRate);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void loadRecordings(Project project) {
            RandomState state = new RandomState(2316317640u);
            DirectoryInfo recordingsDirectory = new DirectoryInfo(Serializer.getRecordingsPath(project));
            if (!recordingsDirectory.Exists) {
                return;
            }
            DirectoryInfo[] directories = recordingsDirectory.GetDirectories(Module1.wd<string>(1885926639 ^ (int)state.ctc(7, 3945883634u)), SearchOption.TopDirectoryOnly);
            for (int num = 0; num < directories.Length; num++) {
                DirectoryInfo directoryInfo = directories[num];
                try {
                    Recording recording = loadMetaInfo(project.experimentSetup, directoryInfo);
                    // A header matching neither format yields null, and the directory is silently
                    // skipped.
                    if (recording == null) {
                        continue;
                    }
                    // Only legacy recordings arrive unserialized, so this rewrites them in the
                    // current layout during the load.
                    if (!recording.isSerialized) {
                        saveRecording(recording, recordingsDirectory.FullName);
                    }
                    // Raw data is loaded only when eye-tracking metadata exists. If loading
                    // reports failure, the raw data is rewritten from the same directory instead
                    // of the recording being dropped.
                    if (recording.eyeTrackingData != null && !RawDataSerializer.loadRawData(recording, project.experimentSetup, directoryInfo)) {
                        RawDataSerializer.reWriteRawData(recording, project.experimentSetup, directoryInfo);
                    }
                    if (recording.lslData != null) {
                        LSLDataSerializer.loadRecordings(recording, project.experimentSetup, directoryInfo);
                    }
                    // The false argument is passed for every recording added here. The
                    // list-changed notification is sent once after the loop rather than per
                    // recording.
                    project.addRecording(recording, false);
                } catch (Exception e) {
                    RandomState errorState = new RandomState(4055807320u);
                    Logging.error(null, LogTag.PI, e.ToString(), Module1.wd<string>(-164527623 ^ (int)errorState.ctc(6, 96215480u)), Module1.vz<string>(2090776488 ^ (int)errorState.ctc(0, 2800522083u)), 147);
                }
            }
            project.notifyRecordingListChanged();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Recording loadMetaInfo(ExperimentSetup setup, DirectoryInfo directory) {
            Recording result = null;
            RandomState state = new RandomState(2351448768u);
            using (BinaryReader binaryReader = new BinaryReader(File.Open(Path.Combine(directory.FullName, Module1.wa<string>(616163403 ^ (int)state.ctc(1, 832361518u))), FileMode.Open))) {
                string text = binaryReader.ReadString();
                if (text.Contains(Module1.vz<string>(1427868902 ^ (int)state.ctc(4, 1027228205u)))) {
                    result = loadLegacyRecording(binaryReader, setup, directory.Name);
                } else {
                    state = new RandomState(1496975437u);
                    if (text.Contains(Module1.wd<string>(-694861928 ^ (int)state.ctc(10, 1892612121u)))) {
                        Recording recording = loadRecording(binaryReader, directory.Name);
                        // Marking it serialized keeps loadRecordings from writing back a file that
                        // is already in the current layout.
                        recording.setSerialized();
                        result = recording;
                    }
                }
            }
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static ValueTuple<string, string, string> parseLegacyEventInfo(Node node, int type, string info) {
            RandomState state = new RandomState(4225895383u);
            switch (type) {
            case 0:
                return new ValueTuple<string, string, string>(Module1.wc<string>(-2469560 ^ (int)state.ctc(1, 110069618u)), string.Empty, node.name);
            case 1:
                string[] parts = info.Split(';', StringSplitOptions.None);
                if (parts.Length == 2) {
                    return new ValueTuple<string, string, string>(Module1.wg<string>(1486155220 ^ (int)state.ctc(1, 2086441664u)), parts[0], parts[1]);
                }
                break;
            case 2:
                return new ValueTuple<string, string, string>(Module1.wd<string>(671751228 ^ (int)state.ctc(0, 1053135987u)), string.Empty, info);
            }
            throw new InvalidDataException(Tx.t[Module1.wg<string>(1164248774 ^ (int)state.ctc(9, 1379055009u))]);
        }

        /// <summary>
        /// Legacy layout: the header fields are the same as in the current layout. Each event
        /// stores an int type, info text only for types 1 and 2, and an int looked up through
        /// setup.getNode. There is no LSL block. Every event loads with isInternal false.
        /// </summary>
        private static Recording loadLegacyRecording(BinaryReader reader, ExperimentSetup setup, string directoryName) {
            string name = reader.ReadString();
            long recordTicks = reader.ReadInt64();
            long durationTicks = reader.ReadInt64();
            int version = reader.ReadInt32();
            int eventCount = reader.ReadInt32();
            List<EventSample> events = new List<EventSample>();
            for (int i = 0; i < eventCount; i++) {
                TimePointUS timestamp = new TimePointUS(reader.ReadInt64());
                int type = reader.ReadInt32();
                string info;
                // Types other than 1 and 2 have no info string in the stream, so reading one here
                // would misalign every later field.
                if (type == 1 || type == 2) {
                    info = reader.ReadString();
                } else {
                    info = string.Empty;
                }
                // The node is resolved against the experiment setup, and its current id and
                // version are stored in the event.
                Node node = setup.getNode(reader.ReadInt32());
                (string typeIdentifier, string key, string value) = parseLegacyEventInfo(node, type, info);
                events.Add(EventSample.Load(timestamp, typeIdentifier, node.id, node.version, key, value, false));
            }
            DataEL eyeTrackingData = loadEyeTrackingData(reader);
            ETPreprocessedData preprocessedData = loadPreprocessedData(reader);
            return new Recording(name, directoryName, new DateTime(recordTicks), new TimeSpan(durationTicks), version, events, eyeTrackingData, preprocessedData, 0L, null);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Recording loadRecording(BinaryReader reader, string directoryName) {
            string name = reader.ReadString();
            long recordTicks = reader.ReadInt64();
            long durationTicks = reader.ReadInt64();
            int version = reader.ReadInt32();
            int eventCount = reader.ReadInt32();
            List<EventSample> events = new List<EventSample>();
            for (int i = 0; i < eventCount; i++) {
                TimePointUS timestamp = new TimePointUS(reader.ReadInt64());
                string typeIdentifier = reader.ReadString();
                string nodeIdText = reader.ReadString();
                int nodeVersion = reader.ReadInt32();
                string key = reader.ReadString();
                string value = reader.ReadString();
                bool isInternal = reader.ReadBoolean();
                // Every field of the event has already been read, so the stream stays aligned. A
                // bad id still aborts the whole recording with InvalidDataException.
                if (!Guid.TryParse(nodeIdText, out Guid nodeID)) {
                    RandomState state = new RandomState(923707781u);
                    throw new InvalidDataException(Tx.t[Module1.wh<string>(-96357126 ^ (int)state.ctc(0, 2404904366u))]);
                }
                events.Add(EventSample.Load(timestamp, typeIdentifier, nodeID, nodeVersion, key, value, isInternal));
            }
            DataEL eyeTrackingData = loadEyeTrackingData(reader);
            ETPreprocessedData preprocessedData = loadPreprocessedData(reader);
            DataLSL lslData = loadLslData(reader);
            return new Recording(name, directoryName, new DateTime(recordTicks), new TimeSpan(durationTicks), version, events, eyeTrackingData, preprocessedData, 0L, lslData);
        }

        /// <summary>
        /// Returns null after consuming just the presence bool. Otherwise it reads fifteen doubles:
        /// the frame rate, then position, up, right, physical size and resolution.
        /// </summary>
        private static DataEL loadEyeTrackingData(BinaryReader reader) {
            if (!reader.ReadBoolean()) {
                return null;
            }
            double frameRate = reader.ReadDouble();
            double positionX = reader.ReadDouble();
            double positionY = reader.ReadDouble();
            double positionZ = reader.ReadDouble();
            double upX = reader.ReadDouble();
            double upY = reader.ReadDouble();
            double upZ = reader.ReadDouble();
            double rightX = reader.ReadDouble();
            double rightY = reader.ReadDouble();
            double rightZ = reader.ReadDouble();
            double sizeX = reader.ReadDouble();
            double sizeY = reader.ReadDouble();
            double resolutionX = reader.ReadDouble();
            double resolutionY = reader.ReadDouble();
            return new DataEL(frameRate, new StimulusPlane {
                position = new Point3d(positionX, positionY, positionZ),
                up = new Vector3d(upX, upY, upZ),
                right = new Vector3d(rightX, rightY, rightZ),
                physicalSizeMM = new Vector2d(sizeX, sizeY),
                resolutionX = resolutionX,
                resolutionY = resolutionY
            });
        }

        private static DataLSL loadLslData(BinaryReader reader) {
            // Any read failure, including the end of stream when no flag was written, is swallowed
            // and gives null, so the recording still loads without LSL data.
            try {
                if (reader.ReadBoolean()) {
                    int channels = reader.ReadInt32();
                    int samplingRate = reader.ReadInt32();
                    return new DataLSL(channels, samplingRate);
                }
                return null;
            } catch (Exception) {
            }
            return null;
        }

        /// <summary>
        /// Reads the fixation count, then that many fixations in write order. A count of zero still
        /// yields an empty, non-null container.
        /// </summary>
        private static ETPreprocessedData loadPreprocessedData(BinaryReader reader) {
            if (!reader.ReadBoolean()) {
                return null;
            }
            int count = reader.ReadInt32();
            List<Fixation> list = new List<Fixation>();
            for (int i = 0; i < count; i++) {
                double x = reader.ReadDouble();
                double y = reader.ReadDouble();
                Point2d pos = new Point2d(x, y);
                TimePointUS tStartUS = new TimePointUS(reader.ReadInt64());
                TimePointUS tEndUS = new TimePointUS(reader.ReadInt64());
                list.Add(new Fixation {
                    pos = pos,
                    tStartUS = tStartUS,
                    tEndUS = tEndUS
                });
            }
            return new ETPreprocessedData(list);
        }
    }
}
