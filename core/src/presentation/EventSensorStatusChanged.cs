/*
 * Reports that a sensor's status changed. The event has no emitting node, so the sample is logged
 * against the evaluating node.
 */
using System;

using core.project;
using core.util;

namespace core.presentation {
    public class EventSensorStatusChanged : ExperimentEvent {
        public Sensor sensor { get; private set; }

        public EventSensorStatusChanged(Sensor s) : base(null) {
            // The sensor is required because the sample reads its name and GUID.
            Assert.assert(s != null);
            sensor = s;
        }

        public override EventSample createEventSample(Node evaluatingNode) {
            return new EventSampleEvent(timestamp, evaluatingNode.id, evaluatingNode.version,
                "SensorStatus", String.Format("{0}/{1}", sensor.GetName(), sensor.GetGuid()));
        }
    }
}
