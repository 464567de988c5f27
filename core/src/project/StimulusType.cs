/*
 * Defines the serializable content kinds placed on a stimulus (question, image, video, screen
 * recording, rectangle, ellipse, area of interest) and a wrapper that keeps an ordered list of
 * stimulus node versions. Each content type sets its rect in its constructor and implements
 * cloneConcreteContent by building a fresh instance from its own fields. VersionedNodeStimulus
 * copies IDs, names and the randomizer ID to every version, reads most other state from the last
 * node, and routes edits to that node. freeze appends a new version after a touched one, and
 * presentation then picks either the touched latest node or the frozen node before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.Runtime.Serialization;
using System.Xml.Serialization;

using core.util;
using core.vecmath;
using core.presentation;

using SysPoint = System.Windows.Point;
using System.Runtime.CompilerServices;


namespace core.project
{
    [DataContract(Namespace = "braralio")]
    public partial class StimulusContentQuestion : StimulusContentDocument
    {
        /// <summary>
        /// Each answer pairs its label with a status string, which isChecked and isUnchecked test.
        /// </summary>
        public IReadOnlyList<(string, string)> answers { get { return _answers.AsReadOnly(); } }
        private static readonly string CHECKED = "Checked";
        private static readonly string UNCHECKED = "Unchecked";

        /// <summary>
        /// A null answers list becomes an empty list. A negative questionID, which cloning passes,
        /// leaves the name as the base class set it.
        /// </summary>
        public StimulusContentQuestion(Rect2d rect, int questionID, byte[] rawRTFData, List<(string, string)> answers) : base(rawRTFData)
        {
            this.rect = rect;
            scale = new SysPoint(1, 1);
            // This list is kept by reference, not copied, so later changes the caller makes to it
            // show up here.
            _answers = answers ?? new List<(string, string)>();
            if (questionID >= 0)
                name = "Question " + questionID;
        }

        /// <summary>
        /// Builds a default question with the text "Question?" and five unchecked answers. The
        /// constructor gets null raw RTF data, so the content is set afterwards by passing the
        /// built FlowDocument to update(doc).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static StimulusContentQuestion createInitial(Rect2d rect, int questionID)
        {
            FlowDocument doc = new FlowDocument();
            List<(string, string)> answers;
            Paragraph para;

            // The font family and size are applied to the whole range while the document is still
            // empty, before the paragraph is added.
            TextRange range = new TextRange(doc.ContentStart, doc.ContentEnd);
            range.ApplyPropertyValue(TextElement.FontFamilyProperty, new FontFamily("Verdana"));
            range.ApplyPropertyValue(TextElement.FontSizeProperty, (double)22);
            answers = new List<(string, string)> { ("Answer 1", UNCHECKED), ("Answer 2", UNCHECKED), ("Answer 3", UNCHECKED), ("Answer 4", UNCHECKED), ("Answer 5", UNCHECKED) };
            para = new Paragraph();
            para.Inlines.Add(new Run("Question?"));
            doc.Blocks.Add(para);

            StimulusContentQuestion qObj = new StimulusContentQuestion(rect, questionID, null, answers);
            qObj.update(doc);

            return qObj;
        }

        /// <summary>
        /// DataContract deserialization runs no constructor, so this sets a default name before the
        /// stored members are read. A stored name, if present, may then replace it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [OnDeserializing]
        private void beforeDeserialize(StreamingContext _)
        {
            name = "Question";
        }

        /// <summary>
        /// IsRequired makes deserialization fail when the stored data has no Answers member.
        /// </summary>
        [DataMember(Name = "Answers", IsRequired = true)]
        private List<(string, string)> _answers;

        /// <summary>
        /// Field initializers also do not run during DataContract deserialization, so a stored
        /// object without this member gets the enum's default value rather than Vertical.
        /// </summary>
        [DataMember(Name = "AnswerOrientation")]
        public Orientation orientation = Orientation.Vertical;

        /// <summary>
        /// Returns true if the answers changed.
        /// </summary>
        public bool update(List<(string, string)> answers_)
        {
            // SequenceEqual compares the tuples pairwise, in order, by value. For example,
            // [("A","Checked")] against [("A","Unchecked")] gives true, and the same answers in
            // another order also count as changed. A null answers_ throws here, before _answers is
            // replaced.
            bool answersChanged = !_answers.SequenceEqual(answers_);

            _answers = answers_;
            return answersChanged; // return if we changed the answers
        }

        /// <summary>
        /// Maps a bool to the status strings used in the answer tuples. false gives UNCHECKED and
        /// true gives CHECKED.
        /// </summary>
        public static string toString(bool status)
        {
            if (!status)
            {
                return UNCHECKED;
            }
            return CHECKED;
        }

        public static bool isChecked(string status)
        {
            // Calling Equals on the constant means a null status returns false instead of
            // throwing. A string that is neither constant is false for both this and isUnchecked.
            return CHECKED.Equals(status);
        }

        public static bool isUnchecked(string status)
        {
            return UNCHECKED.Equals(status);
        }

        protected override StimulusContent cloneConcreteContent()
        {
            // Passing -1 keeps the constructor from renaming the clone. The null answers are then
            // replaced by a new list built from the current answers, so the clone's list can
            // change without affecting this object.
            return new StimulusContentQuestion(rect, -1, _rawRTFDocument, null)
            {
                _answers = new List<(string, string)>(answers),
                orientation = orientation
            };
        }
    }
    
    [DataContract(Namespace = "braralio")]
    public class StimulusContentImage : StimulusContent
    {
        /// <summary>
        /// The value 0 places images in the lowest layer, together with the other base-0 kinds in
        /// this file.
        /// </summary>
        public override int BaseZIndex { get { return 0; } } // images are at the bottom

        public override Resource resource
        {
            get
            {
                return _ImageRes;
            }
        }

        /// <summary>
        /// IsRequired makes loading fail when the image resource is missing.
        /// </summary>
        [DataMember(Name = "ImageRes", IsRequired = true)]
        private Resource _ImageRes;

        [DataMember(Name = "ImageMarkerCount")]
        public int markerCount;

        public StimulusContentImage(Rect2d _rect, Resource rs, int _markerCount)
        {
            rect = _rect;
            scale = new SysPoint(1, 1);
            _ImageRes = rs;
            markerCount = _markerCount;
        }

        protected override StimulusContent cloneConcreteContent()
        {
            // The resource is cloned through its own clone method, so the copy does not hold this
            // object's Resource instance.
            return new StimulusContentImage(rect, _ImageRes.clone(), markerCount);
        }
    }

    [DataContract(Namespace = "braralio")]
    public class StimulusContentVideo : StimulusContent
    {
        public override int BaseZIndex { get { return 0; } } // Videos are at the bottom

        public override Resource resource
        {
            get
            {
                return _VideoRes;
            }
        }

        [DataMember(Name = "VideoRes", IsRequired = true)]
        private Resource _VideoRes;

        public StimulusContentVideo(Rect2d _rect, Resource rs)
        {
            rect = _rect;
            scale = new SysPoint(1, 1);
            _VideoRes = rs;

            // The name comes from the resource path's file name without its extension:
            // "media/clip.mp4" gives "clip". A null rs throws here.
            name = System.IO.Path.GetFileNameWithoutExtension(rs.projectRelPath);
        }

        protected override StimulusContent cloneConcreteContent()
        {
            return new StimulusContentVideo(rect, _VideoRes.clone());
        }
    }

    [DataContract(Namespace = "braralio")]
    public class StimulusContentScreenRecording : StimulusContent
    {
        public override int BaseZIndex { get { return 0; } } // Screen recording are at the bottom

        /// <summary>
        /// Returning false in both overrides keeps a screen recording from being dragged or
        /// resized.
        /// </summary>
        public override bool? overrideDraggable { get { return false; } }
        public override bool? overrideResizable { get { return false; } }

        /// <summary>
        /// Unlike the other content kinds in this file, this constructor sets no scale, so scale
        /// stays at whatever the base class provides.
        /// </summary>
        public StimulusContentScreenRecording(Rect2d _rect)
        {
            rect = _rect;
        }
        protected override StimulusContent cloneConcreteContent()
        {
            return new StimulusContentScreenRecording(rect);
        }
    }


    [DataContract(Namespace = "braralio")]
    public class StimulusContentRectangle : StimulusContent
    {
        public override int BaseZIndex { get { return 0; } } // shapes are at the bottom

        public StimulusContentRectangle(Rect2d _rect)
        {
            rect = _rect;
            scale = new SysPoint(1, 1);
        }

        protected override StimulusContent cloneConcreteContent()
        {
            return new StimulusContentRectangle(rect);
        }
    }

    [DataContract(Namespace = "braralio")]
    public class StimulusContentEllipse : StimulusContent
    {
        public override int BaseZIndex { get { return 0; } } // shapes are at the bottom

        public StimulusContentEllipse(Rect2d _rect)
        {
            rect = _rect;
            scale = new SysPoint(1, 1);
        }

        protected override StimulusContent cloneConcreteContent()
        {
            return new StimulusContentEllipse(rect);
        }
    }


    [DataContract(Namespace = "braralio")]

    public partial class StimulusContentAoi : StimulusContent
    {
        public override int BaseZIndex { get { return DEFAULT_ZINDEX_AOI; } }

        [DataMember(Name = "ColorIndex")]
        public int colorID;

        public override bool? overrideDraggable { get { return true; } }
        public override bool? overrideResizable { get { return true; } }

        /// <summary>
        /// This field is not a DataMember, so it is never stored. init and the clone both reset it
        /// to null.
        /// </summary>
        public object kpiElement; // not saved on disk

        public StimulusContentAoi(Rect2d rect, int aoiID)
        {
            this.rect = rect;
            init();
            if (aoiID >= 0)
                name = "AOI " + aoiID;
        }

        /// <summary>
        /// Deserialization skips the constructor, so init supplies the scale and a random color
        /// first. A stored ColorIndex then replaces the random colorID.
        /// </summary>
        [OnDeserializing]
        private void beforeDeserialize(StreamingContext _)
        {
            init();
        }

        private void init()
        {
            scale = new SysPoint(1, 1);
            // Each new AOI gets a random color index, unless a caller or the stored data sets
            // another one later.
            colorID = ThreadSafeRandom.instance.Next();
            kpiElement = null;
        }

        protected override StimulusContent cloneConcreteContent()
        {
            // The clone keeps this object's color in place of the random one that init gives it,
            // and it does not share kpiElement.
            return new StimulusContentAoi(rect, -1) { colorID = colorID, kpiElement = null };
        }
    }


    [KnownType(typeof(NodeStimulus))]
    [DataContract(Namespace = "braralio")]
    public class VersionedNodeStimulus : Node
    {
        public IReadOnlyList<NodeStimulus> versionedNodes { get { return nodes.AsReadOnly(); } }

        /// <summary>
        /// The newest version is always the last element. This throws if the list is empty, as it
        /// is inside cloneSubClass until the copies are added.
        /// </summary>
        public NodeStimulus latest { get { return nodes[nodes.Count - 1]; } }

        [DataMember(Name = "Nodes")]
        private List<NodeStimulus> nodes = new List<NodeStimulus>();

        override public long intID
        {
            get { return base.intID; }
            set
            {
                // Writes the ID on the wrapper and then on every version, so all versions keep the
                // same intID.
                base.intID = value;
                foreach (var node in nodes)
                {
                    node.intID = value;
                }
            }
        }
        override public string name
        {
            // The getter reads only the newest version, but the setter renames every version and
            // never sets the base name.
            get { return latest.name; }
            set
            {
                foreach (var node in nodes)
                {
                    node.name = value;
                }
            }
        }
        override public Guid? associatedRandomizerID
        {
            get { return base.associatedRandomizerID; }
            set
            {
                base.associatedRandomizerID = value;
                foreach (var node in nodes)
                {
                    node.associatedRandomizerID = value;
                }
            }
        }

        /// <summary>
        /// These read-only values come from the newest version, so they change after freeze appends
        /// a new node.
        /// </summary>
        public override int version { get { return latest.version; } }
        public override bool readOnly { get { return latest.readOnly; } }
        public override int numSignals { get { return latest.numSignals; } }

        public override IReadOnlyList<ConditionalAction> conditionalActions { get { return latest.conditionalActions; } }

        // Note this constructor is private because to avoid for creating a VersionedNodeStimulus from an existing VersionedNodeStimulus.
        private VersionedNodeStimulus(VersionedNodeStimulus o)
        {
            this.id = o.id;
            this.intID = o.intID;
            // The field initializer already left nodes empty. cloneSubClass asserts that it is
            // empty before filling it with deep copies.
            nodes.Clear();
        }

        public VersionedNodeStimulus(NodeStimulus node)
        {
            id = node.id;
            intID = node.intID;
            nodes.Add(node);
            // The wrapper starts with exactly one version, the given node, which also supplies the
            // wrapper's id and intID.
            node.updateStimulusStateFor(null);
        }
        public VersionedNodeStimulus(string name, Project project) : this(new NodeStimulus(name, project)) { }

        override public void initProject(Project project)
        {
            foreach (var node in versionedNodes)
            {
                node.initProject(project);
            }
        }

        override public void clear()
        {
            foreach (var node in versionedNodes)
            {
                node.clear();
            }
        }

        override public bool freeze(int experimentVersion)
        {
            // Only a touched latest version gets frozen with experimentVersion and followed by a
            // new node from createNextVersionNode. Example: [v0 touched] becomes [v0 frozen, v1].
            // The return value tells whether a version was added.
            if (latest.touched)
            {
                latest.freeze(experimentVersion);
                nodes.Add(latest.createNextVersionNode());
                return true;
            }
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        override public Node getVersion(For version)
        {
            switch (version)
            {
                case For.Design:        return this;
                // A touched latest version is presented as it is. Otherwise the node before it is
                // used, which needs at least two nodes: after [v0 frozen, v1 untouched], v0 is
                // returned.
                case For.Presentation:
                    if (latest.touched)
                    {
                        return latest;
                    }
                    int i = nodes.Count;
                    Assert.assert(i >= 2);
                    return nodes[i - 2];
                case For.Analysis:      return this;
                default:
                    Assert.assert(false);
                    return this;
            }
        }

        override public void setupConditionalActions(IExperimentExecutor executor)
        {
            // Conditional actions are set up on the node that getVersion picks for presentation,
            // not on the wrapper.
            getVersion(For.Presentation).setupConditionalActions(executor);
        }

        override public void run(IExperimentExecutor executor, IPresentation presentation, IExperimentRecorder recorder){}

        /// <summary>
        /// Content edits change only the newest version and leave the frozen ones as they are.
        /// </summary>
        public int addContent(StimulusContent content)
        {
            return latest.addContent(content);
        }

        public void removeContent(StimulusContent content)
        {
            latest.removeContent(content);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override Node cloneSubClass()
        {
            // Every version is cloned in order, so the copy keeps the full history without sharing
            // node objects with the original.
            var clone = new VersionedNodeStimulus(this); // because we need to clone everything deep within so we can't just use MemberwiseClone()
            Assert.assert(clone.nodes.Count == 0);
            foreach (var node in nodes)
            {
                clone.nodes.Add((NodeStimulus)node.clone());
            }
            return clone;
        }

        protected override Node copySubClassFor(ExperimentSetup experiment)
        {
            // Unlike cloneSubClass, this wraps an equivalent of the newest version only, so the
            // result starts with a single version.
            return new VersionedNodeStimulus((NodeStimulus)latest.copyAnEquivalentFor(experiment));
        }
    }
}
