/*
 * Condition that holds on every check, ignoring the executor and the events, so its actions fire
 * each time. It carries no state, so clone just makes a new instance.
 */
using core.presentation;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace core.project
{
    [
        DataContract(Namespace = "braralio")
    ]
    public class ConditionTrue : Condition
    {
        public override bool check(IExperimentExecutor executor, List<ExperimentEvent> unhandledEvents)
        {
            return true;
        }

        public override Condition clone()
        {
            return new ConditionTrue();
        }
    }
}
