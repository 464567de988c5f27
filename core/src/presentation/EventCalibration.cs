/*
 * Records how a node's calibration run ended and turns it into a logged sample attributed to that
 * node.
 */
using core.project;
using core.util;

namespace core.presentation {
    public class EventCalibration : ExperimentEvent {
        public bool success { get; private set; }

        public EventCalibration(Node emittingNode, bool success)
            : base(emittingNode) {
            this.success = success;
        }

        public override EventSample createEventSample(Node evaluatingNode) {
            // A false success flag is written as "abort".
            return new EventSampleEvent(
                timestamp,
                emittingNode.id,
                emittingNode.version,
                "calibration",
                success ? "success" : "abort");
        }
    }
}
