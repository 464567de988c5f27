/*
 * Carries a state variable change from a node and turns it into a state sample with the variable's
 * name, its value as text and the internal flag.
 */
using core.project;
using core.util;
using System.Windows;

namespace core.presentation {
    public class EventVariable : ExperimentEvent {
        public StateVariable value { get; private set; }
        /// <summary>
        /// This flag is passed on unchanged as the sample's last argument.
        /// </summary>
        public bool isInternal { get; private set; }

        public EventVariable(Node emittingNode, StateVariable value, bool isInternal)
            : base(emittingNode) {
            this.value = value;
            this.isInternal = isInternal;
        }

        public override core.project.EventSample createEventSample(Node evaluatingNode) {
            return new EventSampleState(timestamp, emittingNode.id, emittingNode.version, value.name, value.valueString, isInternal);
        }
    }
}
