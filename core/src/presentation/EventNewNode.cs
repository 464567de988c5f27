/*
 * Announces that a node has been reached by producing a node sample with the emitting node's id,
 * version and name.
 */
using core.project;
using core.util;

namespace core.presentation {
    public class EventNewNode : ExperimentEvent {
        public EventNewNode(Node n) : base(n) {
        }

        public override EventSample createEventSample(Node evaluatingNode) {
            return new EventSampleNode(timestamp, emittingNode.id, emittingNode.version, emittingNode.name);
        }
    }
}
