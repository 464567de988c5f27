/*
 * Declares experiment actions as a data-contract hierarchy whose KnownType list lets a
 * DataContractSerializer handle the three concrete actions through the abstract base; clone
 * returns a new instance of the same action.
 */
using System;
using System.Runtime.Serialization;
using core;
namespace core.project {
	[DataContractAttribute(Namespace="braralio", Name="Action")]
	[KnownType(typeof(ActionExit))]
	[KnownType(typeof(ActionAbort))]
	[KnownType(typeof(ActionNextRandom))]
	public abstract class ExperimentAction {
		public abstract ExperimentAction clone();
	}

	[DataContractAttribute(Namespace="braralio")]
	public class ActionExit : ExperimentAction {
		/// <summary>
		/// IsRequired makes deserialization fail when SlotIndex is absent; the other two actions
		/// have no data members, so only their type is written.
		/// </summary>
		[DataMemberAttribute(Name="SlotIndex", IsRequired=true)]
		public int slot;

		public ActionExit(int slot) {
			this.slot = slot;
		}

		public override ExperimentAction clone() {
			return new ActionExit(this.slot);
		}
	}
	
	[DataContractAttribute(Namespace="braralio")]
	public class ActionAbort : ExperimentAction {
		public override ExperimentAction clone() {
			return new ActionAbort();
		}
	}

	[DataContractAttribute(Namespace="braralio")]
	public class ActionNextRandom : ExperimentAction {
		public override ExperimentAction clone() {
			return new ActionNextRandom();
		}
	}
}
