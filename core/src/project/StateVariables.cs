/*
 * A dictionary from StateKey to StateVariable, relying on StateKey's ordinal key equality.
 */
using core.util;
using System.Collections.Generic;

namespace core.project {
    public class StateVariables : Dictionary<StateKey, StateVariable> {

    }
}
