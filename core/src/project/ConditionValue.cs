/*
 * Condition that compares a state variable against a fixed right-hand value using one of six
 * relational operators. check scans pending variable events for comparable values. If the
 * executor's current state holds a variable under the right-hand side's key, that stored value
 * alone decides the result. compare turns the sign of the variables' own comparison into a
 * verdict, and an incomparable pair counts only as not-equal. The operator and the right-hand
 * value are serialized, and clone deep-copies the right-hand variable.
 */
using core.presentation;
using System.Collections.Generic;
using System.Runtime.Serialization;
using core.util;
using System.Xml.Serialization;

namespace core.project
{
    [
        DataContract(Namespace = "braralio")
    ]
    public class ConditionValue : Condition
    {
        public enum Operation
        {
            LT,
            LE,
            EQ,
            GE,
            GT,
            NOT_EQ,
        }

        [
            DataMember(Name = "Operation", IsRequired = true)
        ]
        private Operation operation;

        [
            DataMember(Name = "RightHandSideValue", IsRequired = true)
        ]
        private StateVariable rhs;

        public ConditionValue(Operation a, StateVariable b)
        {
            operation = a;
            rhs = b;
        }

        public override bool check(IExperimentExecutor executor, List<ExperimentEvent> unhandledEvents)
        {
            Assert.assert(unhandledEvents != null, "unhandled events can't be null");

            var found = false;

            foreach (var unhandledEvent in unhandledEvents)
            {
                var eventVariable = unhandledEvent as EventVariable;

                // Events of other types, or whose value is not comparable to rhs, are skipped.
                // Once found is true, short-circuiting stops further compare calls.
                if (unhandledEvent is EventVariable && eventVariable.value.isComparableTo(rhs))
                {
                    found = found || compare(eventVariable.value);
                }
            }

            // A state entry under rhs.key takes precedence and its comparison is returned even
            // when a matching event was found. found is used only when the key is absent.
            if (executor.getState().TryGetValue(rhs.key, out var stateVariable))
            {
                return compare((StateVariable)stateVariable);
            }

            return found;
        }

        bool compare(StateVariable lhs)
        {
            // A null result means the pair can't be ordered. Otherwise a negative result passes
            // LT, LE and NOT_EQ, zero passes LE, EQ and GE, and a positive result passes GE, GT
            // and NOT_EQ.
            var cmp = lhs.compare(rhs);
            int? state = null;

            if (cmp != null)
            {
                state = (int)cmp;
                var resZeroish = state == 0;

                switch (operation)
                {
                    case Operation.LT:
                        {
                            if (resZeroish || state > 0)
                            {
                                return false;
                            }
                            break;
                        }
                    case Operation.LE:
                        {
                            if (state > 0)
                            {
                                return false;
                            }
                            break;
                        }
                    case Operation.EQ:
                        {
                            if (!resZeroish)
                            {
                                return false;
                            }
                            break;
                        }
                    case Operation.GE:
                        {
                            if (state < 0)
                            {
                                return false;
                            }
                            break;
                        }
                    case Operation.GT:
                        {
                            if (resZeroish || state < 0)
                            {
                                return false;
                            }
                            break;
                        }
                    case Operation.NOT_EQ:
                        {
                            if (resZeroish)
                            {
                                return false;
                            }
                            break;
                        }
                    default:
                        Assert.assert(false, "");
                        return false;
                }

                return true;
            }

            // Incomparable values are treated as unequal, so only NOT_EQ holds, and EQ and every
            // ordering fail.
            return operation == Operation.NOT_EQ;
        }

        public override Condition clone()
        {
            return new ConditionValue(operation, (StateVariable)rhs.clone());
        }
    }
}
