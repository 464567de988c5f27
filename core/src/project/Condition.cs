using System.Collections.Generic;
using System.Runtime.Serialization;

using core.presentation;

namespace core.project
{
    /// <summary>
    /// A condition that describes when a specific actions should be performed.
    /// </summary>
    [DataContract(Namespace = "braralio")]
    [KnownType(typeof(ConditionTrue))]
    [KnownType(typeof(ConditionKeyTyped))]
    [KnownType(typeof(ConditionMouseClick))]
    [KnownType(typeof(ConditionTimeout))]
    [KnownType(typeof(ConditionValue))]
    public abstract class Condition
    {
        /// <summary>
        /// Checks the condition. In addition to the executor, it also gets all events that occured since this method was called last.
        /// </summary>
        /// <returns>The result of the condition check.</returns>
        /// <param name="executor">The experiment executor instance.</param>
        /// <param name="unhandledEvents">A (mutable) list of all events that occured since the last check.</param>
        public abstract bool check(IExperimentExecutor executor, List<ExperimentEvent> unhandledEvents);
        public abstract Condition clone();
    }
}
