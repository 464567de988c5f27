/*
 * Pairs a condition with the actions to run when it holds, as stored in the project's data
 * contract. Null actions are dropped both when built in code and after deserialization, so the
 * list and its read-only view never hold null. clone deep-copies the condition and every action.
 */
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.Linq;

namespace core.project
{
    [
        DataContract(Namespace = "braralio", Name = "ConditionAction"),
        KnownType(typeof(Condition)),
        KnownType(typeof(ExperimentAction))
    ]
    public class ConditionalAction
    {
        [
            DataMember(Name = "Condition", IsRequired = true)
        ]
        public Condition condition { get; private set; }

        [
            DataMember(Name = "Actions", IsRequired = true)
        ]
        List<ExperimentAction> actionList;

        public IReadOnlyList<ExperimentAction> actions
        {
            // The wrapper can't be modified, but it reflects any later change to the underlying
            // list.
            get { return actionList.AsReadOnly(); }
        }

        public ConditionalAction(Condition a, params ExperimentAction[] b)
        {
            condition = a;
            actionList = new List<ExperimentAction>(b);
            actionList.RemoveAll(e => e == null);
        }

        [
            OnDeserialized
        ]
        protected void onDeserialized(StreamingContext c)
        {
            actionList.RemoveAll(a => a == null);
        }

        public ConditionalAction clone()
        {
            var clonedActions = actionList.ConvertAll(a => a.clone());

            return new ConditionalAction(condition.clone(), clonedActions.ToArray());
        }
    }
}
