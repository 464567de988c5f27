/*
 * Represents one stimulus node of a project: it holds an ordered list of stimulus contents, keeps
 * their resources registered with the project, and tracks an edit state (initial, touched,
 * read-only) with stimulus and experiment version numbers. Editing non-AOI content or the
 * background colour marks the node touched. freeze makes it read-only, and createNextVersionNode
 * gives a writable clone with the version raised by one. Before running, setupConditionalActions
 * turns the node's abort and continue settings into key or timeout conditions. run then starts
 * screen recording if needed and shows the node. After deserialization, older schema revisions are
 * upgraded in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using System.Runtime.Serialization;

using core.settings;
using core.util;
using core.presentation;

namespace core.project
{
	[DataContract(Namespace = "braralio"), KnownType(typeof(StimulusContent))]
	public class NodeStimulus : Node
	{
		/// <summary>
		/// The values are ordered, and touched compares with &lt;=, so a READONLY node also counts
		/// as touched: READONLY (2) &gt;= TOUCHED (1).
		/// </summary>
		private enum State
		{
			INITIAL = 0x0,						// User has not touched this setting in this version
			TOUCHED = 0x1,						// User has touched this setting once or more
			READONLY = 0x2						// State is readonly, i.e. don't touch this setting
		};

		#region Properties

		public Color backgroundColor
		{
			get
			{
				return this._backgroundColor;
			}
			set
			{
				// Only a real change marks the node touched. The constructor's field initializer
				// already holds the default, so initDefaults leaves a new node INITIAL.
				bool changed = this._backgroundColor != value;
				if (changed)
				{
					this._backgroundColor = value;

					this.updateStimulusStateFor(null);
				}
			}
		}

		[DataMember(Name = "BGColor", EmitDefaultValue = false)]
		private Color _backgroundColor = NodeStimulus.defaultBackgroundColor;

		// Determines if a stimulus is the special screenrecording-stimulus...
		public StimulusContentScreenRecording screenRecording
		{
			get
			{
				// Linear scan that returns the first screen-recording content in list order, or
				// null when there is none.
				using (var it = this._contents.GetEnumerator())
				{
					while (it.MoveNext())
					{
						var content = it.Current;

						var recording = content as StimulusContentScreenRecording;
						if (recording != null)
						{
							return recording;
						}
					}

				}

				return (null);
			}
		}

        public IReadOnlyList<StimulusContent> contents
        {
			get
			{
				// Callers get a read-only wrapper and must go through addContent and
				// removeContent, which keep project resources and the touched state in step.
				return (this._contents.AsReadOnly());
			}
        }

        public bool touched
		{
			get
			{
				return (NodeStimulus.State.TOUCHED <= this._state);
			}
		}

		public override bool readOnly
		{
			get
			{
				return (NodeStimulus.State.READONLY == this._state);
			}
		}

		public override System.Windows.Visibility visibility
		{
			get
			{
				// Screen-recording stimuli are collapsed; all others are visible.
				return (this.screenRecording != null ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible);
			}
		}

		public int experimentVersion
		{
			get
			{
				return (this._experimentVersion);
			}
		}

		public override int version
		{
			get
			{
				return (this._version);
			}
		}

		#endregion

		#region NodeStimulus

		// Constructor
		public NodeStimulus(string name, Project parentProject) : base(name)
		{
			this.initDefaults();

			this._contents = new List<StimulusContent>();

			// Registers this node with the project's settings; clear undoes this.
			this.initProject(parentProject);
		}

		public static NodeStimulus loadV0(string name, int numAOIs, Byte[] argb, Project parentProject)
		{
			// backgroundColor goes through the property setter, so a stored colour that differs
			// from the default marks the loaded node TOUCHED. argb must hold at least four bytes
			// in A, R, G, B order.
			NodeStimulus node = new NodeStimulus(name, parentProject)
			{
				_numAOIs = numAOIs,
				backgroundColor = Color.FromArgb(argb[0], argb[1], argb[2], argb[3])
			};

			return (node);
		}

		private void initDefaults()
		{
			this._experimentVersion = -1;
			this._version = 0;

			this._state = NodeStimulus.State.INITIAL;
			this._numAOIs = 0;
			this._numQuestions = 0;

			this.backgroundColor = NodeStimulus.defaultBackgroundColor;
		}

		public override void initProject(Project project)
		{
			this._project = project;
			
			this._project.registerSetting(this);
		}

		public override void clear()
		{
			// Needs a project. It releases each content's resource, empties the list, unregisters
			// the node and drops the project, so addContent would fail its assert afterwards.
			Assert.assert(this._project != null);
			
			using (var it = this._contents.GetEnumerator())
			{
				while (it.MoveNext())
				{
					var content = it.Current;

					if (content.resource != null)
					{
						this._project.resources.remove(content.resource);
					}
				}
			}
			
			this._contents.Clear();
			
			this._project.removeSetting(this);
			this._project = null;
		}

		public int getNextAOIID()
		{
			var node = this;
			// Pre-increment, so the first ID is 1. The counter is serialized, so IDs continue
			// after a reload instead of restarting.
			++node._numAOIs;

			return (node._numAOIs);
		}

		public int getNextQuestionID()
		{
			var node = this;
			++node._numQuestions;

			return (node._numQuestions);
		}

		public void updateStimulusStateFor(StimulusContent content)
		{
			// AOI edits never change the state. Anything else, including null from the colour
			// setter, marks a writable node TOUCHED; a READONLY state is kept.
			bool isAoi = content is StimulusContentAoi;
			if (isAoi)
			{
				// Don't update stimulus with AOI changes...

				return;
			}

			bool writable = !this.readOnly ? true : false;

			if (writable)
			{
				this._state = NodeStimulus.State.TOUCHED;
			}
		}

		#endregion

		#region Node

		public override bool freeze(int experimentVersion)
		{
			// A node can be frozen only once; the experiment version it was frozen for is recorded
			// with it.
			Assert.assert(this._state != NodeStimulus.State.READONLY);

			this._state = NodeStimulus.State.READONLY;
			this._experimentVersion = experimentVersion;

			return (true);
		}

		#endregion

		#region NodeStimulus

		public NodeStimulus createNextVersionNode()
		{
			// The clone carries contents, counters and colour. Resetting to INITIAL makes it
			// writable again; e.g. a frozen version 2 yields an editable version 3.
			NodeStimulus next = (NodeStimulus)this.clone();

			next._state = NodeStimulus.State.INITIAL;
			next._version = this._version + 1;

			return (next);
		}

		public int addContent(StimulusContent content)
		{
			// Read-only nodes still accept AOI content, so AOIs stay editable after freezing.
			bool allowed = !this.readOnly || content is StimulusContentAoi;
			Assert.assert(allowed);

			this._contents.Add(content);

			Assert.assert(this._project != null);

			if (content.resource != null)
			{
				this._project.resources.AddResource(content.resource);
			}

			this.updateStimulusStateFor(content);

			// Returns the new list count, which is the 1-based position of the added content.
			return (this._contents.Count);
		}

		public void removeContent(StimulusContent content)
		{
			bool allowed = !this.readOnly || content is StimulusContentAoi;
			Assert.assert(allowed);
			
			this._contents.Remove(content);

			Assert.assert(this._project != null);

			if (content.resource != null)
			{
				this._project.resources.remove(content.resource);
			}

			this.updateStimulusStateFor(content);
		}

		public override void setupConditionalActions(IExperimentExecutor executor)
		{
			base.setupConditionalActions(executor);

			// The node's settings are looked up by id and must exist.
			NodeSettings settings = GlobalSettings.getSetting(this.id);

			Assert.assert(settings != null);

			using (var it = settings.abort.transparent.GetEnumerator())
			{
				while (it.MoveNext())
				{
					var current = it.Current;

					string condition = current;

					Key key, modifier;
					// Each abort string is tried first as a key chord, then as a time span;
					// strings matching neither are skipped. Timeouts are also registered with the
					// executor so it can fire them.
					if (ParseUtil.parseKey(condition, out key, out modifier))
					{
						ConditionKeyTyped keyCondition = new ConditionKeyTyped(key, modifier);

						this._liveConditionalActions.Add(
							new ConditionalAction(keyCondition, new ExperimentAction[] { new ActionAbort() })
						);
					}
					else if (ParseUtil.parseTime(condition, out TimeSpan timeout))
					{
						ConditionTimeout timeoutCondition = new ConditionTimeout(timeout);

						this._liveConditionalActions.Add(
							new ConditionalAction(timeoutCondition, new ExperimentAction[] { new ActionAbort() })
						);

						executor.addTimeout(this, timeout);
					}
				}
			}

			using (var it = settings.continuee.transparent.GetEnumerator())
			{
				while (it.MoveNext())
				{
					var current = it.Current;

					string condition = current;

					if (ParseUtil.parseKey(condition, out Key key, out Key modifier))
					{
						ConditionKeyTyped keyCondition = new ConditionKeyTyped(key, modifier);

						// Continue conditions end the node with ActionExit(0) instead of aborting.
						this._liveConditionalActions.Add(
							new ConditionalAction(keyCondition, new ExperimentAction[] { new ActionExit(0) })
						);
					}
					else if (ParseUtil.parseTime(condition, out TimeSpan timeout))
					{
						ConditionTimeout timeoutCondition = new ConditionTimeout(timeout);

						this._liveConditionalActions.Add(
							new ConditionalAction(timeoutCondition, new ExperimentAction[] { new ActionExit(0) })
						);

						executor.addTimeout(this, timeout);
					}
				}
			}
		}

		public override void run(IExperimentExecutor executor, IPresentation presentation, IExperimentRecorder recorder)
		{
			if (this.screenRecording != null)
			{
				// Recording starts before the node is shown, so the capture includes the
				// presentation.
				if (recorder != null)
				{
					recorder.startRecording(this);
				}
			}

			if (presentation != null)
			{
				presentation.showNode(this);
			}
		}

		#endregion

		#region Node (protected)

		protected override Node cloneSubClass()
		{
			NodeStimulus result = new NodeStimulus(this.name, this._project);

			using (var it = this._contents.GetEnumerator())
			{
				while (it.MoveNext())
				{
					var content = it.Current;

					// Contents go through addContent, which registers each cloned resource. The
					// state is copied only afterwards because addContent asserts against non-AOI
					// content on a read-only node.
					result.addContent(content.clone());
				}
			}

			result._experimentVersion = this._experimentVersion;
			result._version = this._version;
			result._state = this._state;
			result._numAOIs = this._numAOIs;
			result._numQuestions = this._numQuestions;

			result.backgroundColor = this.backgroundColor;

			return (result);
		}

		protected override Node copySubClassFor(ExperimentSetup experiment)
		{
			// Unlike cloneSubClass, the state and version are not copied, so the copy starts at
			// version 0 and INITIAL.
			NodeStimulus result = new NodeStimulus(this.name, this._project);

			result._experimentVersion = this._experimentVersion;
			result._numAOIs = this._numAOIs;
			result._numQuestions = this._numQuestions;
			result.backgroundColor = this.backgroundColor;

			result.initProject(this._project);

			using (var it = this._contents.GetEnumerator())
			{
				while (it.MoveNext())
				{
					var content = it.Current;

					result.addContent(content.copy());
				}
			}

			// Settings are copied last, once the new node's settings entry exists.
			NodeStimulus.copyOwnSettings(this, result);

			return (result);
		}

		#endregion

		#region Implementation

		private static void copyOwnSettings(NodeStimulus orig, NodeStimulus result)
		{
			var origSettings = GlobalSettings.getSetting(orig.id);
			Assert.assert(origSettings != null);

			var resultSettings = GlobalSettings.getSetting(result.id);
			Assert.assert(resultSettings != null);

			// Only values set on this node itself are copied; inherited ones stay unset so the
			// copy keeps inheriting them.
			if (!origSettings.abort.isInherited)
			{
				resultSettings.abort.set(origSettings.abort.transparent);
			}

			if (!origSettings.continuee.isInherited)
			{
				resultSettings.continuee.set(origSettings.continuee.transparent);
			}
		}

		[OnDeserializing]
		private void onDeserializing(StreamingContext sc)
		{
			// Resets fields before stored members are read, so members missing from older data
			// keep their defaults. _legacyState is cleared so only a stored value can appear.
			this.initDefaults();

			this._legacyState = null;
		}

		[OnDeserialized]
		private void onDeserialized(StreamingContext sc)
		{
			System.Int32 revision = this._schemaRevision;
			// Revisions -1, 0, 1 and 4 need no change. Revision 2 converts the string state, and 3
			// also assigns z-indices. Any other revision throws. Afterwards every content must sit
			// above its base z-index.
			switch (revision)
			{
				case -1:
					{
						break;
					}
				case 0:
					{
						break;
					}
				case 1:
					{
						break;
					}
				case 2:
					{
						this.upgradeState();

						break;
					}
				case 3:
					{
						this.upgradeState();

						this.upgradeZIndices();

						break;
					}

				case 4:
					{
						break;
					}

				default:
					{
						throw new System.IO.InvalidDataException(Tx.t["general.err.fault"]);
					}
			}

			using (var it = this._contents.GetEnumerator())
			{
				while (it.MoveNext())
				{
					var content = it.Current;

					Assert.assert(content.BaseZIndex < content.zIndex);
				}
			}
		}

		#endregion

		#region Upgrade

		private void upgradeState()
		{
			String legacyState = this._legacyState;

			// A null or unknown legacy string leaves _state as read from NodeState, or INITIAL by
			// default.
			switch (legacyState)
			{
				case "INITIAL":
					{
						this._state = NodeStimulus.State.INITIAL;

						break;
					}
				case "TOUCHED":
					{
						this._state = NodeStimulus.State.TOUCHED;

						break;
					}
				case "READONLY":
					{
						this._state = NodeStimulus.State.READONLY;

						break;
					}
			}

			this._legacyState = null;
		}

		private void upgradeZIndices()
		{
			// Only the bases 0 and 0x3fffffff are allowed. Each content gets its base plus a
			// running count in list order; e.g. bases 0, 0, 0x3fffffff give z-indices 1, 2 and
			// 0x3fffffff+1.
			System.Collections.Generic.Dictionary<System.Int32, System.Int32> counts = new System.Collections.Generic.Dictionary<System.Int32, System.Int32>();

			counts[0] = 0;
			counts[0x3fffffff] = 0;

			using (var it = this._contents.GetEnumerator())
			{
				while (it.MoveNext())
				{
					var content = it.Current;

					System.Int32 count;
					System.Boolean found;

					found = counts.TryGetValue(content.BaseZIndex, out count);

					Assert.assert(found);

					counts[content.BaseZIndex] = ++count;

					content.zIndex = content.BaseZIndex + count;
				}
			}
		}

		#endregion

		#region Fields

		private static readonly Color defaultBackgroundColor = System.Windows.SystemColors.ActiveBorderColor;

		[DataMember(Name = "NodeState")]
		private State _state;

		[DataMember(Name = "ExperimentVersion")]
		private Int32 _experimentVersion;

		[DataMember(Name = "StimulusVersion")]
		private Int32 _version;

		[DataMember(Name = "ContentElements", IsRequired = true)]
		private List<StimulusContent> _contents;

		/// <summary>
		/// Serialized under "AOI"; it is the last AOI ID handed out, not necessarily the current
		/// number of AOIs.
		/// </summary>
		[DataMember(Name = "AOI")]
		private Int32 _numAOIs;

		[DataMember(Name = "NumQuestions")]
		private Int32 _numQuestions;

		private Project _project;

		/// <summary>
		/// Older files stored the state as a string under "State"; upgradeState converts it and
		/// then clears it.
		/// </summary>
		[DataMember(Name = "State", IsRequired = false)]
		private String _legacyState;

		#endregion
	}
}
