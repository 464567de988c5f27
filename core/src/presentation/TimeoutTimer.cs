using System;
using System.Collections.Generic;
using System.Threading;
using core.project;
using core.util;


namespace core.presentation {


    /// <summary>
    /// Manages timeout events as a node is being executed.
    /// To use: add one or more timeout times with <see cref="addTimeout"/>
    /// and start timers with <see cref="start(Node)"/>
    /// and stop them with <see cref="stop(Node)"/>
    /// When a node is stopped, no timeouts are fired, until it's restarted.
    /// </summary>
    public class TimeoutTimer : IDisposable
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="sink">Event sink that will receive timeout events.</param>
        /// <param name="setup">The experiment setup. Will be used to initialize the timeouts.</param>
        public TimeoutTimer(ExperimentExecutor sink, ExperimentSetup setup)
        {
            mutex = new object();
            timeouts = new Dictionary<Guid, List<TimeSpan>>();
            eventSink = sink;

            foreach (Node n in setup.nodes)
            {
                Assert.assert(!timeouts.ContainsKey(n.id), "timeouts.ContainsKey(n.id)", "TimeoutTimer constructor");
                timeouts.Add(n.id, new List<TimeSpan>());
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Dispose the timer and all the timeout timers it manages.
        /// </summary>
        public void Dispose()
        {
            lock (mutex)
            {
                stop(currentNode);
                foreach (var timer in stoppedTimers)
                    timer.Dispose();
            }
        }

        #endregion

        /// <summary>
        /// Add a timeout for a particular node.
        /// </summary>
        /// <param name="node">The node to add the timeout for.</param>
        /// <param name="timeout">The timespan away to set the timeout.</param>
        public void addTimeout(Node node, TimeSpan timeout)
        {
            lock (mutex)
            {
                Assert.assert(currentNode == null && nodeTimers.Count == 0, "nodeTimers.Count == 0", "TimeoutTimer.addTimeout");
                Assert.assert(timeouts.TryGetValue(node.id, out List<TimeSpan> list), "timeouts.TryGetValue( node.id, out list )", "TimeoutTimer.addTimeout");
                list.Add(timeout);
                list.Sort((a, b) => (int)(a - b).TotalMilliseconds);
            }
        }

        
        /// <summary>
        /// Start the timers for the <see cref="Node"/>.
        /// Must call this before getting timeout events,
        /// or if timers have been stopped.
        /// </summary>
        /// <param name="node">The node that is current.</param>
        public void start(Node node)
        {
            lock (mutex)
            {
                Assert.assert(currentNode == null && nodeTimers.Count == 0, "nodeTimers.Count == 0", "TimeoutTimer.stop");

                if (timeouts.TryGetValue(node.id, out List<TimeSpan> list))
                {
                    currentNode = node;
                    generation++;
                    foreach(var timeout in list)
                    {
                        int nodeTimers_count = nodeTimers.Count;
                        nodeTimers.Add(new Timer(onTimeout, new TimeoutState { activeCount = nodeTimers_count, node = node, timeout = timeout, generation = generation }, timeout, Timeout.InfiniteTimeSpan));
                    }
                }
            }
        }


        /// <summary>
        /// Stop th timers for the <see cref="Node"/>.
        /// Call this when no events are wanted.
        /// </summary>
        /// <param name="node">the node that is current.</param>
        public void stop(Node node)
        {
            lock (mutex)
            {
                if (currentNode != null)
                {
                    if (currentNode.id == node.id)
                    {
                        foreach (var timer in nodeTimers)
                            timer.Change(-1, -1);
                        stoppedTimers.AddRange(nodeTimers);
                        nodeTimers.Clear();
                        currentNode = null;
                    }
                }
            }
        }


        private void onTimeout(object o)
        {
            lock (mutex)
            {
                var data = (TimeoutState)o;
                if (currentNode != null)
                {
                    if (currentNode.id == data.node.id && data.generation == generation)
                    {
                        eventSink.pushEvents(new ExperimentEvent[] { new EventTimeout(data.node, data.timeout) });
                    }
                }
            }
        }

        readonly Dictionary<Guid, List<TimeSpan>> timeouts;
        readonly ExperimentExecutor eventSink;
        object mutex;
        Node currentNode;
        int generation;
        List<Timer> nodeTimers = new List<Timer>();
        List<Timer> stoppedTimers = new List<Timer>();

        private class TimeoutState
        {
            public Node node;
            public int activeCount = -1;
            public TimeSpan timeout = TimeSpan.Zero;
            public int generation;
        }
    }
}
