using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using core.presentation;
using core.project;
using core.sensors;
using core.settings;
using core.vecmath;
using Xunit;

namespace tests
{
    /// <summary>
    /// The experiment run without its WPF window: sensors through RecordingSetup, the executor's graph
    /// interpretation (events, conditions, actions, timeouts, aborts) and the randomizer's picks.
    /// </summary>
    public class RunTests
    {
        /// <summary>
        /// A stimulus without WPF: like NodeStimulus it sets up a timeout condition, and like the
        /// presentation window after showing it, it signals its onset when run.
        /// </summary>
        private class TimedNode : Node
        {
            private readonly TimeSpan timeout;
            private readonly ExperimentAction action;

            public TimedNode(TimeSpan timeout, ExperimentAction action)
            {
                this.timeout = timeout;
                this.action = action;
            }

            public override void initProject(Project project) { }
            public override void clear() { }
            protected override Node cloneSubClass() => throw new NotSupportedException();
            protected override Node copySubClassFor(ExperimentSetup experiment) => throw new NotSupportedException();

            public override void setupConditionalActions(IExperimentExecutor executor)
            {
                base.setupConditionalActions(executor);
                _liveConditionalActions.Add(new ConditionalAction(new ConditionTimeout(timeout), action));
                executor.addTimeout(this, timeout);
            }

            public override void run(IExperimentExecutor executor, IPresentation presentation, IExperimentRecorder recorder)
            {
                executor.pushEvents(new EventOnset(this));
            }
        }

        /// <summary>The executor with its graph interpretation run on the calling thread.</summary>
        private class GraphRun : ExperimentExecutor
        {
            public readonly List<IExperimentExecutor.Status> statuses = new List<IExperimentExecutor.Status>();

            public GraphRun(params Node[] chain) : base(configure(true, chain))
            {
                ExperimentStatusEvent += (sender, status) => { lock (statuses) statuses.Add(status); };
            }

            public void execute() => executeGraph();
            public List<EventSample> events => _events;
        }

        /// <summary>An experiment whose nodes run one after the other on exit slot 0.</summary>
        private static ExecutorConfigurator configure(bool dryRun, params Node[] chain)
        {
            var experiment = new ExperimentSetup(null);
            foreach (Node node in chain)
                experiment.addNode(node);
            for (int i = 0; i + 1 < chain.Length; i++)
                experiment.connect(chain[i], 0, chain[i + 1]);

            return new ExecutorConfigurator
            {
                experiment = experiment,
                dryRun = dryRun,
                presentationDisplay = new DisplaySettings { IdentifierName = "display" },
                // The window cannot be had without WPF; the nodes of these runs never call it.
                presentation = Unsafe.As<IPresentation>(new object()),
            };
        }

        [Fact]
        public void GraphRunsFromStartThroughATimeoutToTheEnd()
        {
            var start = new NodeStart();
            var stimulus = new TimedNode(TimeSpan.FromMilliseconds(30), new ActionExit(0));
            var end = new NodeEnd();
            var run = new GraphRun(start, stimulus, end);

            run.execute();

            Assert.Equal(new[] { start.id, stimulus.id, end.id }, run.events.OfType<EventSampleNode>().Select(e => e.nodeID));
            Assert.Contains(run.events, e => e.nodeID == stimulus.id && e.key == "timeout");
            Assert.Equal("finalize", run.events.Last().key);
            Assert.Contains(run.statuses, s => s is StatusExperimentEventQueued q && q.queuedEvents.Any(e => e is EventTimeout));
        }

        [Fact]
        public void StopSignalAndAbortActionEndTheRunAsAborted()
        {
            // The Stop button pushes a finalize-abort while a stimulus is shown.
            var shown = new TimedNode(TimeSpan.FromMinutes(1), new ActionExit(0));
            var stopped = new GraphRun(new NodeStart(), shown, new NodeEnd());
            stopped.ExperimentStatusEvent += (sender, status) =>
            {
                if (status is StatusExperimentEventQueued q && q.queuedEvents.Any(e => e is EventOnset && e.emittingNode == shown))
                    stopped.pushEvents(new EventFinalize(EventFinalize.Manner.Abort));
            };
            Assert.ThrowsAny<Exception>(() => stopped.execute());
            Assert.IsType<StatusExperimentAborted>(stopped.statuses.Last());

            // A timer firing after the end is dropped without a word.
            stopped.pushEvents(new EventTimeout(shown, TimeSpan.Zero));
            Assert.IsType<StatusExperimentAborted>(stopped.statuses.Last());

            // A node's abort condition.
            var end = new NodeEnd();
            var aborting = new GraphRun(new NodeStart(), new TimedNode(TimeSpan.FromMilliseconds(10), new ActionAbort()), end);
            Assert.ThrowsAny<Exception>(() => aborting.execute());
            Assert.IsType<StatusExperimentAborted>(aborting.statuses.Last());
            Assert.DoesNotContain(aborting.events, e => e.nodeID == end.id);
        }

        [Fact]
        public void RandomizerPicksDistinctNodesAndItsCountDrivesTheConditions()
        {
            var ids = new[] { Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid() };
            var randoms = new RandomNodesContainer();

            Assert.Equal(2, randoms.reset(ids, 2).value);
            var picked = new[] { randoms.popNext(), randoms.popNext() };
            Assert.Subset(new HashSet<Guid>(ids), new HashSet<Guid>(picked));
            Assert.NotEqual(picked[0], picked[1]);

            // The executor keeps the count it receives as state (consume(EventVariable)); the randomizer's
            // conditions look it up with keys of their own.
            StateVariableNumeric count = randoms.getCountVariable();
            var executor = new ExperimentExecutor(configure(true, new NodeStart()));
            executor.getState()[count.key] = count;
            var noEvents = new List<ExperimentEvent>();
            Assert.True(new ConditionValue(ConditionValue.Operation.EQ, RandomNodesContainer.makeCountVariable(0)).check(executor, noEvents));
            Assert.False(new ConditionValue(ConditionValue.Operation.GT, RandomNodesContainer.makeCountVariable(0)).check(executor, noEvents));
        }

        [Fact]
        public async Task SimulatedTrackerRecordsThroughRecordingSetupIntoTheFileItsLoaderReads()
        {
            // A sensor that cannot connect (no LSL stream here) stops the chain and is named.
            var lsl = new List<Sensor> { new SensorLSL() };
            Assert.True(RecordingSetup.LoadSensors(lsl, true).Value);
            var refused = RecordingSetup.ConnectSensors(lsl, true);
            Assert.False(refused.Value);
            Assert.Equal(SensorLSL.productName, refused.SensorName);

            var sensors = new List<Sensor> { new SensorELMock() };
            string dir = Path.Combine(Path.GetTempPath(), "runtests-" + Guid.NewGuid());
            Directory.CreateDirectory(dir);
            try
            {
                Assert.True(RecordingSetup.LoadSensors(sensors, true).Value);
                Assert.True(RecordingSetup.ConnectSensors(sensors, true).Value);
                Assert.True(RecordingSetup.StartSensors(sensors, true, "display").Value);
                var writers = RecordingSetup.StartRecording(sensors, dir);
                Assert.NotNull(writers.Value);

                sensors[0].LogEvent(new EventSampleNode(TimePointUS.nowUnixUTC, Guid.NewGuid(), 0, "stimulus"));
                await Task.Delay(100);

                RecordingSetup.StopSensors(sensors);
                RecordingSetup.CloseWriters(writers.Value);
                Assert.False(sensors[0].isStarted);
                await Task.Delay(50); // the tracker's timer thread may still be delivering its last sample

                var data = (DataEL)sensors[0].GetData();
                var recorded = new HashSet<long>(data.samples.Select(g => g.timestampMicroSec));
                data.samples.Clear();
                data.nodes.Clear();
                var recording = new Recording("participant", "record", DateTime.Now, TimeSpan.Zero, 0, new List<EventSample>(), data, null);
                RawDataSerializer.loadRawData(recording, null, new DirectoryInfo(dir));

                Assert.NotEmpty(data.samples);
                Assert.Subset(recorded, new HashSet<long>(data.samples.Select(g => g.timestampMicroSec)));
                Assert.Equal("stimulus", Assert.Single(data.nodes).value);

                // Disconnecting the started tracker stops its samples.
                int delivered = 0;
                ((SensorEL)sensors[0]).GazeSampleEvent += (_, _) => delivered++;
                Assert.True(sensors[0].Start());
                Assert.True(sensors[0].Disconnect());
                await Task.Delay(50);
                int afterDisconnect = delivered;
                await Task.Delay(100);
                Assert.Equal(afterDisconnect, delivered);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
