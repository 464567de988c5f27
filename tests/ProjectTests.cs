using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using core.eventdetection;
using core.presentation;
using core.project;
using core.sensors;
using core.vecmath;
using Xunit;

namespace tests
{
    /// <summary>
    /// Recordings on disk: the recording file of saveRecording, the eye tracker's raw CSV (current and legacy
    /// revision) and the LSL raw file, each written by its writer and read back by its loader.
    /// </summary>
    public class ProjectTests
    {
        private static string tempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "cydetra_project_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        private static Recording elRecording(string dir) =>
            new Recording("el", dir, DateTime.Now, TimeSpan.Zero, 1, new List<EventSample>(),
                new DataEL(60, StimulusFactory.create(new Vector2d(500, 300), 1920, 1080, 0, 0, 20)), null);

        private static void assertSameEvents(IEnumerable<EventSample> expected, IEnumerable<EventSample> actual)
        {
            string text(EventSample e) => $"{e.typeIdentifier}|{(long)e.timestamp}|{e.nodeID}|{e.nodeVersion}|{e.key}|{e.value}|{e.isInternal}";
            Assert.Equal(expected.Select(text), actual.Select(text));
        }

        private static string gazeText(eyelogic.GazeSample g) => string.Join("|", new object[] {
            g.timestampMicroSec, g.index, g.porFiltered.x, g.porFiltered.y, g.porRaw.x, g.porRaw.y,
            g.porLeft.x, g.porLeft.y, g.eyePositionLeft.x, g.eyePositionLeft.y, g.eyePositionLeft.z, g.pupilRadiusLeft,
            g.porRight.x, g.porRight.y, g.eyePositionRight.x, g.eyePositionRight.y, g.eyePositionRight.z, g.pupilRadiusRight });

        private class PlainNode : Node
        {
            public PlainNode(string name) : base(name) { }
            public override void initProject(Project project) { }
            public override void clear() { }
            protected override Node cloneSubClass() => new PlainNode(null);
            protected override Node copySubClassFor(ExperimentSetup experiment) => new PlainNode(null);
            public override void run(IExperimentExecutor executor, IPresentation presentation, IExperimentRecorder recorder) { }
        }

        [Fact]
        public void recordingFileWrittenBySaveRecordingReadsBack()
        {
            string dir = tempDir();
            // No events: the Guid format of an event row is a hidden string the stand-in cannot give (see README).
            var events = new List<EventSample>();
            var eyeTracking = new DataEL(60, StimulusFactory.create(new Vector2d(500, 300), 1920, 1080, 0, 0, 20));
            var fixation = new Fixation { pos = new Point2d(0.25, -0.5), tStartUS = new TimePointUS(1_000_120), tEndUS = new TimePointUS(1_000_190) };
            var recording = new Recording("session 1", "ER_240102_030405", new DateTime(2024, 1, 2, 3, 4, 5), TimeSpan.FromSeconds(7), 3,
                events, eyeTracking, new ETPreprocessedData(new List<Fixation> { fixation }), 0, new DataLSL(8, 250));

            RecordingSerialization.saveRecording(recording, dir);
            Assert.True(recording.isSerialized);

            // The meta file's name and its format tag are hidden strings that differ between writer and reader,
            // so the file is opened here and its body handed to the reader of the current format.
            string file = Directory.GetFiles(Path.Combine(dir, recording.directory)).Single();
            Recording read;
            using (var reader = new BinaryReader(File.OpenRead(file))) {
                reader.ReadString();
                read = (Recording)typeof(RecordingSerialization).GetMethod("loadRecording", BindingFlags.NonPublic | BindingFlags.Static)
                    .Invoke(null, new object[] { reader, recording.directory });
            }

            Assert.Equal((recording.name, recording.recordDate, recording.duration, recording.version), (read.name, read.recordDate, read.duration, read.version));
            Assert.Empty(read.events);
            Assert.Equal(60, read.eyeTrackingData.frameRate);
            Assert.Equal(eyeTracking.stimulusPlane, read.eyeTrackingData.stimulusPlane);
            Assert.Equal(fixation, read.preprocessedData.getFixations().Single());
            Assert.Equal((8, 250), (read.lslData.channels, read.lslData.samplingRate));
        }

        [Fact]
        public void rawDataCsvReadsBackWhatTheWriterWrote()
        {
            string dir = tempDir();
            var node = Guid.NewGuid();
            var gaze = new eyelogic.GazeSample {
                timestampMicroSec = 1_000_000, index = 7,
                porFiltered = new eyelogic.Point2d(1.5, 2.25), porRaw = new eyelogic.Point2d(1.25, 2),
                porLeft = new eyelogic.Point2d(double.MinValue, double.MinValue), porRight = new eyelogic.Point2d(3, 4),
                eyePositionLeft = new eyelogic.Point3d(-30.5, 600, 170), eyePositionRight = new eyelogic.Point3d(30, 600, 170.25),
                pupilRadiusLeft = double.MinValue, pupilRadiusRight = 1.75
            };
            var events = new List<EventSample> {
                new EventSampleNode(new TimePointUS(999_000), node, 1, "Stimulus"),
                new EventSampleState(new TimePointUS(1_000_005), node, 1, "answer", "yes", true),
            };
            using (var file = File.CreateText(Path.Combine(dir, "rawdata.csv"))) {
                RawDataSerializer.writeRawDataHeader(file);
                RawDataSerializer.writeRawData(file, events[0]);
                RawDataSerializer.writeRawData(file, gaze);
                RawDataSerializer.writeRawData(file, events[1]);
            }

            Recording recording = elRecording(dir);
            Assert.True(RawDataSerializer.loadRawData(recording, null, new DirectoryInfo(dir)));

            assertSameEvents(events, recording.eyeTrackingData.nodes);
            Assert.Equal(gazeText(gaze), gazeText(recording.eyeTrackingData.samples.Single()));
        }

        [Fact]
        public void legacyRawDataIsRewrittenAsRevision1AndReadsBack()
        {
            string dir = tempDir();
            var experiment = new ExperimentSetup(null);
            var start = new NodeStart { intID = 0x1f };
            experiment.addNode(start);
            File.WriteAllLines(Path.Combine(dir, "rawdata.csv"), new[] {
                "original_millis;type;nodeId",
                "999000;ND;1f",
                "1000000;gaze;7;;1.5;2.25;1.25;2;;;-30.5;600;170;;3;4;30;600;170.25;1.75",
            });

            Recording legacy = elRecording(dir);
            Assert.False(RawDataSerializer.loadRawData(legacy, experiment, new DirectoryInfo(dir)));
            Assert.Equal(start.id, legacy.eyeTrackingData.nodes.Single().nodeID);
            Assert.Equal(2.25, legacy.eyeTrackingData.samples.Single().porFiltered.y);
            RawDataSerializer.reWriteRawData(legacy, experiment, new DirectoryInfo(dir));

            Recording rewritten = elRecording(dir);
            Assert.True(RawDataSerializer.loadRawData(rewritten, experiment, new DirectoryInfo(dir)));
            assertSameEvents(legacy.eyeTrackingData.nodes, rewritten.eyeTrackingData.nodes);
            Assert.Equal(gazeText(legacy.eyeTrackingData.samples.Single()), gazeText(rewritten.eyeTrackingData.samples.Single()));
        }

        [Theory]
        [InlineData(null)]                                                          // no file
        [InlineData("a;b")]                                                         // first line too short
        [InlineData("original_millis;nodeType;nodeId\n;header;;;rev;1")]            // revision missing
        [InlineData("original_millis;nodeType;nodeId\n;header;;;revision;1\n1;gaze")] // row too short
        [InlineData("original_millis;nodeType;nodeId\n;header;;;revision;1\n1;ND;no-guid;1;;Stimulus;")]
        [InlineData("original_millis;nodeType;nodeId\n;header;;;revision;1\nx;gaze;1;;;;;;;;;;;;;;;;;;;;")]
        public void rawDataLoaderRejectsBrokenFiles(string content)
        {
            string dir = tempDir();
            if (content != null)
                File.WriteAllText(Path.Combine(dir, "rawdata.csv"), content);
            Assert.ThrowsAny<Exception>(() => RawDataSerializer.loadRawData(elRecording(dir), null, new DirectoryInfo(dir)));
        }

        [Fact]
        public void lslRecordingReadsBackWhatTheWriterWrote()
        {
            string dir = tempDir();
            var node = Guid.NewGuid();
            var samples = new List<LSLSample> {
                new LSLSample { time = TimeSpan.FromTicks(12_345_670), lslTime = 4711.12345678, epoch = 3, samples = new List<double> { 0.5, -1.25 } },
                new LSLSample { time = TimeSpan.FromTicks(12_385_670), lslTime = 4711.16345678, epoch = 4, samples = new List<double> { 1e-7, 42 } },
            };
            var events = new List<EventSample> {
                new EventSampleState(new TimePointUS(1_234_567), node, 2, "answer", "a|b", true),
                new EventSampleEvent(new TimePointUS(1_234_600), node, 2, "onset", "Stimulus"),
            };
            using (var file = File.CreateText(Path.Combine(dir, "recording.rawdata"))) {
                LSLDataSerializer.writeRawDataHeader(file, new DataLSL(2, 250));
                LSLDataSerializer.writeRawData(file, samples[0]);
                LSLDataSerializer.writeRawData(file, events[0]);
                LSLDataSerializer.writeRawData(file, samples[1]);
                LSLDataSerializer.writeRawData(file, events[1]);
            }

            var recording = new Recording("lsl", dir, DateTime.Now, TimeSpan.Zero, 1, new List<EventSample>(), null, null, 0, new DataLSL(2, 250));
            Assert.True(LSLDataSerializer.loadRecordings(recording, null, new DirectoryInfo(dir)));

            string text(LSLSample s) => $"{s.time.Ticks}|{s.lslTime:R}|{s.epoch}|{string.Join(",", s.samples.Select(v => v.ToString("R")))}";
            Assert.Equal(samples.Select(text), recording.lslData.samples.Select(text));
            assertSameEvents(events, recording.lslData.nodes);
        }

        [Theory]
        [InlineData(null, typeof(FileNotFoundException))]
        [InlineData("LSL;1;0", typeof(InvalidDataException))]
        [InlineData("CGLSL1;Internal;0;1;\nS;12;x;3;0.5;1;", typeof(FormatException))]
        [InlineData("CGLSL1;Internal;0;1;\nE;\n12;\nno-guid;1;\nkey|value;\nEV;external;", typeof(FormatException))]
        public void lslLoaderRejectsBrokenFiles(string content, Type expected)
        {
            string dir = tempDir();
            if (content != null)
                File.WriteAllText(Path.Combine(dir, "recording.rawdata"), content);
            var recording = new Recording("lsl", dir, DateTime.Now, TimeSpan.Zero, 1, new List<EventSample>(), null, null, 0, new DataLSL(2, 250));
            Assert.Throws(expected, () => LSLDataSerializer.loadRecordings(recording, null, new DirectoryInfo(dir)));
        }

        [Fact]
        public void copyOfANodeGetsItsOwnIdAndKeepsItsName()
        {
            var node = new PlainNode("Stimulus");
            Node copy = node.copyAnEquivalentFor(null);
            Assert.NotEqual(node.id, copy.id);
            Assert.Equal("Stimulus", copy.name);
        }
    }
}
