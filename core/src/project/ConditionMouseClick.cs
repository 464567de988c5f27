/*
 * Condition satisfied when a pending mouse-click event uses the configured button and, if a click
 * count is set, the same count. The button and the optional count are serialized data members. The
 * button can be read or replaced after construction, and clone copies both values.
 */
using core.presentation;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Windows.Input;
using core.util;

namespace core.project
{
    [
        DataContract(Namespace = "braralio"),
    ]
    public class ConditionMouseClick : Condition
    {
        [
            DataMember(Name = "EventKeyID", IsRequired = true)
        ]
        private MouseButton eventKey;

        [
            DataMember(Name = "ClickCount")
        ]
        public int? clickCount { get; private set; }

        public ConditionMouseClick(MouseButton a, int? b)
        {
            eventKey = a;
            clickCount = b;
        }

        public MouseButton getKey()
        {
            return eventKey;
        }

        public override bool check(IExperimentExecutor executor, List<ExperimentEvent> unhandledEvents)
        {
            Assert.assert(unhandledEvents != null, "unhandled events can't be null");

            return unhandledEvents.Exists((ExperimentEvent a) => {
                var eventMouseClick = a as EventMouseClick;

                if (eventMouseClick == null)
                {
                    return false;
                }

                // A null clickCount falls back to the event's own count, so the second test always
                // holds. For example, clickCount 2 matches only events with count 2, while null
                // matches single and double clicks alike.
                return eventMouseClick.mouseButton == eventKey &&
                    eventMouseClick.clickCount == (clickCount ?? eventMouseClick.clickCount);
            });
        }

        public void setKey(MouseButton mouseKey)
        {
            eventKey = mouseKey;
        }

        public override Condition clone()
        {
            return new ConditionMouseClick(eventKey, clickCount);
        }
    }
}
