/*
 * Marks the end of an experiment, either graceful or aborted, as an event with no emitting node.
 */
using System;
using core.project;

namespace core.presentation {
    public class EventFinalize : ExperimentEvent {
        public enum Manner {
            Gracefully,
            Abort
        }

        public Manner manner { get; private set; }

        public EventFinalize(Manner m) : base(null) {
            this.manner = m;
        }

        public override EventSample createEventSample(Node evaluatingNode) {
            // The manner is not written into the sample, which carries the evaluating node and an
            // empty detail.
            return new EventSampleEvent(timestamp, evaluatingNode.id, evaluatingNode.version, "finalize", String.Empty);
        }
    }
}
