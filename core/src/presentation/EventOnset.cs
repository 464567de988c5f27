/*
 * Logs a node's onset as an "onset" sample whose detail is the emitting node's name.
 */
using core.project;
using core.util;

namespace core.presentation {
    public class EventOnset : ExperimentEvent {
        public EventOnset(Node n) : base(n) {
        }

        public override EventSample createEventSample(Node evaluatingNode) {
            return new EventSampleEvent(timestamp, emittingNode.id, emittingNode.version, "onset", emittingNode.name);
        }
    }
}
