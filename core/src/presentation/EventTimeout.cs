/*
 * Records a timeout requested by a node and logs the requested span in milliseconds.
 */
using System;
using core.project;

namespace core.presentation {
    public class EventTimeout : ExperimentEvent {
        public TimeSpan requestedTimeout { get; private set; }

        public EventTimeout(Node emittingNode, TimeSpan requestedTimeout) : base(emittingNode) {
            this.requestedTimeout = requestedTimeout;
        }

        public override EventSample createEventSample(Node evaluatingNode) {
            // TotalMilliseconds is a double, so a span of 1.5 seconds is written as "1500".
            return new EventSampleEvent(timestamp, emittingNode.id, emittingNode.version, "timeout", $"{requestedTimeout.TotalMilliseconds}");
        }
    }
}
