/*
 * Defines immutable samples recorded on an experiment node. Each sample holds a timestamp, node ID
 * and version, a key, a value and an internal flag, and is labelled with a two-letter type code.
 * The static Load overloads turn a stored code back into the matching subclass and return null for
 * unknown codes. Subclasses only fix their code and decide which constructor arguments reach the
 * base.
 */
using System;
using core;
using core.vecmath;

namespace core.project {
	/// <summary>Represents an event/state sample on an experiment node</summary>
	public abstract class EventSample {
		/// <summary>
		/// Code that Load compares against; each subclass returns a fixed constant.
		/// </summary>
		public abstract string       typeIdentifier { get; }

		public TimePointUS timestamp   { get; private set; }
		public Guid        nodeID      { get; private set; }
		public int         nodeVersion { get; private set; }
		public string      key         { get; private set; }
		public string      value       { get; private set; }
		public bool        isInternal  { get; private set; }

		protected EventSample(TimePointUS timestamp, Guid nodeID, int nodeVersion, string key, string value, bool isInternal) {
			this.timestamp = timestamp;
			this.nodeID      = nodeID;
			this.nodeVersion = nodeVersion;
			this.key         = key;
			this.value       = value;
			this.isInternal  = isInternal;
		}


		/// <summary>
		/// This overload recognizes only "ND"; any other code, including "EV" and "ST", yields null
		/// because no key or internal flag is available.
		/// </summary>
		public static EventSample Load(TimePointUS timestamp, string typeIdentifier, Guid nodeID, int nodeVersion, string name) {
			if (typeIdentifier == "ND") {
				return new EventSampleNode(timestamp, nodeID, nodeVersion, name);
			} else {
				return null;
			}
		}


		/// <summary>
		/// nameOrValue becomes the node name for "ND", where key and isInternal are dropped, and
		/// the value otherwise; isInternal reaches the base only for "ST". The string comparison is
		/// case-sensitive, so "nd" returns null.
		/// </summary>
		public static EventSample Load(TimePointUS timestamp, string typeIdentifier, Guid nodeID, int nodeVersion, string key, string nameOrValue, bool isInternal) {
			if        (typeIdentifier == "ND") {
				return new EventSampleNode (timestamp, nodeID, nodeVersion,            nameOrValue                   );
			} else if (typeIdentifier == "EV") {
				return new EventSampleEvent(timestamp, nodeID, nodeVersion, key,       nameOrValue                   );
			} else if (typeIdentifier == "ST") {
				return new EventSampleState(timestamp, nodeID, nodeVersion, key,       nameOrValue, isInternal );
			} else {
				return null;
			}
		}
	}


	public partial class EventSampleNode : EventSample {
		public override string        typeIdentifier { get { return "ND";    } }

		/// <summary>
		/// Node samples always get an empty key and isInternal false, and a null name is stored as
		/// an empty value.
		/// </summary>
		public EventSampleNode(TimePointUS timestamp, Guid nodeID, int nodeVersion, string name) : base(timestamp, nodeID, nodeVersion, string.Empty, name ?? string.Empty, false) {
		}
	}

	public class EventSampleEvent : EventSample {
		public override string        typeIdentifier { get { return "EV";    } }

		/// <summary>
		/// Event samples are never internal; key and value pass through unchanged, null included.
		/// </summary>
		public EventSampleEvent(TimePointUS timestamp, Guid nodeID, int nodeVersion, string key, string value) : base(timestamp, nodeID, nodeVersion, key, value, false) {
		}
	}

	public class EventSampleState : EventSample {
		public override string        typeIdentifier { get { return "ST";    } }

		public EventSampleState(TimePointUS timestamp, Guid nodeID, int nodeVersion, string key, string value, bool isInternal) : base(timestamp, nodeID, nodeVersion, key, value, isInternal) {
		}
	}
}
