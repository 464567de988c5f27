using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Windows;
using d = core.project;
using c = core.system;
using u = core.util;
using core.presentation;

namespace core.project
{
    [DataContract(Namespace = "braralio")]
    public abstract class Node
    {
        public enum For
        {
            Design,
            Presentation,
            Analysis
        }

        /// <summary>
        /// This UID is deprecated, and should only exist for legacy transitional purposes. 
        /// </summary>
        [DataMember(Name = "UID", IsRequired = true)]
        long _uid = 0;
        Guid _id;
        [DataMember(Name = "Name")]
        string _name;
        [DataMember(Name = "AccociatedRandomizer")]
        Guid? _assocRandomizer = null;
        [DataMember(Name = "NumSignals", IsRequired = true)]
        int _numSignals = 1;
        [DataMember(Name = "PosX")]
        double _xpos = 0;
        [DataMember(Name = "PosY")]
        double _ypos = 0;
        [DataMember(Name = "ConditionActionElements", IsRequired = true)]
        protected List<ConditionalAction> _serializedConditionalActions;
        /// <summary>
        /// This list is the de facto accessible list of ConditionActions. It is altered initially by *Node.setup*, but is then the most up-to-date and reliable of the two lists.
        /// </summary>
        protected List<ConditionalAction> _liveConditionalActions;

        protected const int DESERIALIZING_SCHEMA_REVISION = 4;
        [DataMember(Name = "SerializedRevision")]
        protected int _softwareRevision;
        [DataMember(Name = "DeserializingMinRevision")]
        protected int _schemaRevision;

        [DataMember(Name = "GUID")]
        public Guid id { get { return _id; } protected set { _id = value; } }
        public Point renderPosition
        {
            get { return new Point(_xpos, _ypos); }
            set
            {
                _xpos = value.X;
                _ypos = value.Y;
            }
        }
        /// <summary>
        /// This is deprecated, and should only exist for legacy transitional purposes. 
        /// </summary>
        public virtual long intID { get { return _uid; } set { _uid = value; } }
        public virtual string name { get { return _name; } set { _name = value; } }
        public virtual string displayName { get { return name ?? GetType().Name; } }
        public virtual Guid? associatedRandomizerID { get { return _assocRandomizer; } set { _assocRandomizer = value; } }
        public virtual int numSignals { get { return _numSignals; } protected set { _numSignals = value; } }

        public virtual bool readOnly { get { return false; } }
        public virtual Visibility visibility { get { return Visibility.Visible; } }
	    public virtual int version { get { return 0; } }

        public virtual IReadOnlyList<ConditionalAction> conditionalActions { 
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] get {
                u::Assert.assert(_liveConditionalActions != null, "Cannot access Conditional Actions until setupConditionalActions() is called.");
                return _liveConditionalActions.AsReadOnly();
            }
        }

        protected Node()
        {
            init();
            _serializedConditionalActions = new List<ConditionalAction>();
        }
        protected Node(string propertyName) : this()
        {
            name = propertyName;
        }
        private void init()
        {
            _uid = 0;
            id = Guid.NewGuid();
            numSignals = 1;
            _xpos = 0;
            _ypos = 0;
            _liveConditionalActions = new List<ConditionalAction>();
        }
        public abstract void initProject(Project project);
        public abstract void clear();
        protected abstract Node cloneSubClass();
        /// <summary>
        /// Make a (noninitializing) copy of this node for an experiment in progress.
        /// This will be similar to a clone, but not exactly. Some fields will be left initial,
        /// and we sometimes copy to change subclasses.
        /// 
        /// As a convenience, this will copy this node's conditional actions.
        /// </summary>
        public Node clone()
        {
            var newNode = cloneSubClass();
            newNode.intID = intID;
            newNode.id = id;
            newNode._name = name;
            newNode._numSignals = numSignals;
            newNode._serializedConditionalActions = _serializedConditionalActions.ConvertAll((a) => a.clone());
            newNode.renderPosition = renderPosition;
            newNode.associatedRandomizerID = associatedRandomizerID;
            return newNode;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Node copyAnEquivalentFor(ExperimentSetup experiment)
        {
            var newNode = copySubClassFor(experiment);
            newNode._name = name;
            newNode._numSignals = numSignals;
            newNode._serializedConditionalActions = _serializedConditionalActions.ConvertAll((a) => a.clone());

            // Don't carry this value over, it will get set by the project and experiment at a propper time.
            newNode.associatedRandomizerID = null;

            u::Assert.assert(newNode.id != Guid.Empty);
            u::Assert.assert(newNode.id != id);

            return newNode;
        }
        protected abstract Node copySubClassFor(ExperimentSetup experiment);

        public abstract void run(IExperimentExecutor executor, IPresentation presentation, IExperimentRecorder recorder);

        public virtual bool freeze(int experimentVersion)
        {
            // Do nothing by default. This is desirable for many nodes.
            return false;
        }

        /// <summary>
        /// Reserve the right to return a Frozen version of yourself.
        /// </summary>
        public virtual Node getVersion(For version)
        {
            // Do nothing by default. This is desirable for many nodes.
            return this;
        }

        /// <summary>
        /// Do any necessary initialization of conditional actions. 
        /// 
        /// It is expected that the experiment executor is in the process of initializing.
        /// </summary>
        public virtual void setupConditionalActions(IExperimentExecutor executor)
        {
            _liveConditionalActions = new List<ConditionalAction>();
            _liveConditionalActions.AddRange(_serializedConditionalActions);
        }

        public bool isCurrentSchema { get { return _schemaRevision == DESERIALIZING_SCHEMA_REVISION; } }
        [OnSerializing]
        void saveSoftwareRevision(StreamingContext c)
        {
            _softwareRevision = c::ProductInfo.revision;
            _schemaRevision = DESERIALIZING_SCHEMA_REVISION;
        }
        [OnDeserializing]
        void checkNullSerialization(StreamingContext c)
        {
            init();
            _softwareRevision = 0;
            _schemaRevision = 0;
        }
    }
}
