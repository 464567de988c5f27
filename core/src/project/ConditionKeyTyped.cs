/*
 * Condition satisfied when the pending events contain a keyboard event that matches a configured
 * key and modifier. With no key configured, any keyboard event satisfies it. Only the two nullable
 * key fields drive matching, and clone copies them into a new instance.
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
    public class ConditionKeyTyped : Condition
    {
        private Key? controlKey;

        private Key? keyCode;

        public ConditionKeyTyped(Key? a, Key? b)
        {
            controlKey = a ?? default;
            keyCode = b;
        }

        public override bool check(IExperimentExecutor executor, List<ExperimentEvent> unhandledEvents)
        {
            Assert.assert(unhandledEvents != null, "unhandled events can't be null");

            // Exists stops at the first matching event and skips non-keyboard events. Under
            // nullable equality, a null modifier never matches an event whose modifier has a
            // value.
            return unhandledEvents.Exists((ExperimentEvent a) => {
                var eventKeyboard = a as EventKeyboard;

                if (eventKeyboard == null)
                {
                    return false;
                }

                if (keyCode == null)
                {
                    return true;
                }

                return eventKeyboard.key == keyCode &&
                    eventKeyboard.controlKey == controlKey;
            });
        }

        public override Condition clone()
        {
            return new ConditionKeyTyped(controlKey, keyCode);
        }
    }
}
