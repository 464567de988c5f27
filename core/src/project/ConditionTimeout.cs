/*
 * Condition satisfied once a pending timeout event reports a requested duration at least as long
 * as the configured one. The duration is a serialized data member that clone copies.
 */
using core.presentation;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using core.util;

namespace core.project
{
    [
        DataContract(Namespace = "braralio"),
    ]
    public class ConditionTimeout : Condition
    {
        [
            DataMember(Name = "Timeout")
        ]
        public TimeSpan timeout { get; private set; }

        public ConditionTimeout(TimeSpan a)
        {
            timeout = a;
        }

        public override bool check(IExperimentExecutor executor, List<ExperimentEvent> unhandledEvents)
        {
            Assert.assert(unhandledEvents != null, "unhandled events can't be null");

            // Non-timeout events cast to null and give a null duration, which compare rejects.
            return unhandledEvents.Exists(a => compare((a as EventTimeout)?.requestedTimeout));
        }

        public bool compare(TimeSpan? timeout)
        {
            if (timeout != null)
            {
                // With 5 s configured, an event of 7 s gives Compare 1 and passes, 3 s gives -1
                // and fails, and equal durations pass.
                return TimeSpan.Compare((TimeSpan)timeout, this.timeout) >= 0;
            }

            return false;
        }

        public override Condition clone()
        {
            return new ConditionTimeout(timeout);
        }
    }
}
