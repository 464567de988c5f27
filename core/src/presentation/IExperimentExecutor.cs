using System;
using System.Collections.Generic;
using core.project;
using core.util;

namespace core.presentation
{
    public interface IExperimentExecutor
    {
        void addTimeout(Node node, TimeSpan timeout);

        /// <summary>
        /// This will populate previously empty StateVariableNumeric's (with ID's stored
        /// in NodeRandomizer.VARIABLE_ID_LIST) with the GUID's of randomly selected nodes.
        /// </summary>
        /// <remarks>
        /// The intended uses are the following.
        /// 1. Before an experiment starts, set the lists for all NodeRandomizers,
        ///    using any of the Node's to be present in that list. This is done
        ///    externally, in ExperimentSetup.populateProcessLists.
        /// 2. When a StateVariableNumeric is encountered which has ID
        ///    NodeRandomizer.VARIABLE_ID_LIST and no value, each which have a NumericComparison
        ///    wherein the Condition or Action is to enter a DoEventAction, controlling an OutputEvent
        ///    targeting at least one ExperimentNode, then that node is removed from the process list,
        ///    and used in place of the empty StateVariableNumeric from now on.
        /// </remarks>
        void setProcessList(NodeRandomizer node, IReadOnlyList<Guid> processIDs);

        /// <summary>
        /// Get a snapshot of the current state
        /// </summary>
        StateVariables getState();

        /// <summary>
        /// Generate some events, which will be processed by the ExperimentExecutor in due order.
        /// This is the primary way to initiate activity, rather than waiting for events
        /// to/from dependencies.
        /// </summary>
        void pushEvents(params ExperimentEvent[] events);

        public abstract class Status
        {
            public abstract string msg { get; }
            public object[] msgArgs { get; private set; }

            protected Status()
            {
                setArgs();
            }

            protected void setArgs(params object[] args)
            {
                this.msgArgs = args;
            }
        }
    }

    public abstract class StatusExperimentStarted : IExperimentExecutor.Status
    {
        public ExperimentSetup experiment { get; protected set; }
        public bool dryRun { get; protected set; }
    }

    public class StatusExperimentRecordingStarted : StatusExperimentStarted
    {
        public override string msg => Tx.t["StatusMessage.ExperimentExecutorStarted"];

        public StatusExperimentRecordingStarted(ExperimentSetup e)
        {
            this.experiment = e;
            this.dryRun = false;
        }
    }

    public class StatusExperimentDryRunStarted : StatusExperimentStarted
    {
        public override string msg => Tx.t["StatusMessage.ExperimentDryRunStarted"];

        public StatusExperimentDryRunStarted(ExperimentSetup e)
        {
            experiment = e;
            dryRun = true;
        }
    }

    public class StatusRecordingStored : IExperimentExecutor.Status
    {
        public override string msg => Tx.t["StatusMessage.RecordingSaved"];

        public StatusRecordingStored(string path)
        {
            setArgs(path);
        }
    }

    public class StatusExperimentFinished : IExperimentExecutor.Status
    {
        public override string msg => Tx.t["StatusMessage.ExperimentFinished"];
    }

    public class StatusExperimentAborted : IExperimentExecutor.Status
    {
        private string _msg;
        public override string msg => _msg;

        public StatusExperimentAborted()
        {
            _msg = Tx.t["StatusMessage.ExperimentAborted"];
            setArgs();
        }

        public StatusExperimentAborted(string description, params object[] args)
        {
            _msg = description;
            setArgs(args);
        }
    }

    public class StatusExperimentEventQueued : IExperimentExecutor.Status
    {
        public IReadOnlyList<ExperimentEvent> queuedEvents { get; private set; }
        public override string msg => string.Empty;

        public StatusExperimentEventQueued(params ExperimentEvent[] events)
        {
            queuedEvents = new List<ExperimentEvent>(events);
        }
    }

    public class RandomNodesContainer
    {
        private object mutex;
        private List<Guid> remaining;

        /// <summary>
        /// Set new list of nodes, pick n at random.
        /// </summary>
        public StateVariableNumeric reset(IReadOnlyList<Guid> list, int n)
        {
            lock (mutex)
            {
                remaining.Clear();
                remaining.AddRange(list);

                Assert.assert(0 <= n && n <= remaining.Count, nameof(n), $"{n} > {remaining.Count}");

                while (n < remaining.Count)
                    popNext();

                return makeCountVariable(remaining.Count);
            }
        }

        /// <returns>
        /// The next randomly selected node-ID.
        /// </returns>
        public Guid popNext()
        {
            Guid ret;
            lock (mutex)
            {
                if (1 >= remaining.Count)
                {
                    ret = remaining[0];
                    remaining.Clear();
                }
                else
                {
                    var countBefore = remaining.Count;
                    var indexOfPicked = NumericOps.RangeRandom(ThreadSafeRandom.instance, 0, countBefore);
                    ret = remaining[indexOfPicked];

                    remaining[indexOfPicked] = remaining[countBefore - 1];
                    remaining.RemoveAt(countBefore - 1);
                }
            }
            return ret;
        }

        /// <returns>
        /// The current count of remaining nodes to be popped.
        /// </returns>
        public StateVariableNumeric getCountVariable()
        {
            lock (mutex)
            {
                return makeCountVariable(remaining.Count);
            }
        }

        public static StateVariableNumeric makeCountVariable(int i)
        {
            return new StateVariableNumeric(NodeRandomizer.VARIABLE_ID_NUM_RANDOM, i);
        }

        public RandomNodesContainer()
        {
            mutex = Concurrency.newLock();
            remaining = new List<Guid>();
        }
    }
}
