using System;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using core.util;
using core.vecmath;

namespace core.project {
    /// <summary>
    /// Base for all contents that can be on a stimulus
    /// </summary>
    [DataContract(Namespace = "braralio")]
    [KnownType(typeof(StimulusContentDocument))]
    [KnownType(typeof(StimulusContentText))]
    [KnownType(typeof(StimulusContentQuestion))]
    [KnownType(typeof(StimulusContentImage))]
    [KnownType(typeof(StimulusContentVideo))]
    [KnownType(typeof(StimulusContentRectangle))]
    [KnownType(typeof(StimulusContentEllipse))]
    [KnownType(typeof(StimulusContentAoi))]
    [KnownType(typeof(StimulusContentScreenRecording))]
    [KnownType(typeof(Resource))]
    public abstract class StimulusContent {
        public const int ZINDEX_INVALID = int.MinValue;

        /// <summary>
        /// a z index that stimulus contents should not have
        /// </summary>
        public const int ZINDEX_EDIT = int.MaxValue;

        public const int ZINDEX_BACKGROUND = int.MinValue + 1;
        public const int DEFAULT_ZINDEX_ELEMENT = 0;
        public const int DEFAULT_ZINDEX_AOI = int.MaxValue >> 1; // bit about the middle but still within uint32
        public const int DEFAULT_ZINDEX_OVERLAY = int.MaxValue - 1;
        private static readonly string APPENDIX_MARKER_NAME;
        private static readonly string APPENDIX_MARKER_NUMBER;
        private static readonly Regex APPENDIX_MARKER_PATTERN;
        private bool? _overrideDraggable, _overrideResizable;

        [DataMember(Name = "Name", IsRequired = true)]
        public string name;

        private System.Guid _contentId;

        [DataMember(Name = "Rect", IsRequired = true)]
        private System.Windows.Rect _dataRect;

        /// <summary>
        /// position, width and height
        /// </summary>
        public Rect2d rect;

        [DataMember(Name = "ZIndex")]
        public int zIndex;

        /// <summary>
        /// the size of the content, the width to height ratio should usually be preserved at most resizes
        /// </summary>
        [DataMember(Name = "SizePx", IsRequired = true)]
        public System.Windows.Size sizePx;

        /// <summary>
        /// in addition to the other size informations, we want to be able to zoom into elements
        /// for that we introduce a new scale value
        /// </summary>
        [DataMember(Name = "Scale", IsRequired = true)]
        public System.Windows.Point scale;


        public virtual bool? overrideDraggable {
            get => _overrideDraggable;
            protected set => _overrideDraggable = value;
        }

        public virtual bool? overrideResizable {
            get => _overrideResizable;
            protected set => _overrideResizable = value;
        }

        [DataMember(Name = "ContentID")]
        public System.Guid contentID {
            get => _contentId;
            private set => _contentId = value;
        }

        public abstract int BaseZIndex { get; }

        /// <summary>
        /// sub-classes must implement cloning of their own values, this function gets called by clone()
        /// </summary>
        /// <returns>an empty copy of the respective content, the name etc. will be set by clone</returns>
        protected abstract StimulusContent cloneConcreteContent();

        public virtual Resource resource => null;

        public StimulusContent() {
            initializeDefaults();
        }

        private void initializeDefaults() {
            contentID = Guid.NewGuid();
            name = string.Empty;
            zIndex = BaseZIndex;
            scale = new System.Windows.Point(1, 1);
        }

        [OnSerializing]
        private void onSerializing(StreamingContext context) {
            _dataRect = new System.Windows.Rect(rect.x, rect.y, rect.w, rect.h);
        }

        [OnDeserializing]
        private void onDeserializing(StreamingContext context) {
            initializeDefaults();
        }

        // this function gets called after the constructor is deserialized
        [OnDeserialized]
        private void onDeserialized(StreamingContext context) {
            rect = new Rect2d();
            rect.x = _dataRect.X;
            rect.y = _dataRect.Y;
            rect.w = _dataRect.Width;
            rect.h = _dataRect.Height;
            _dataRect = System.Windows.Rect.Empty;
        }

        public StimulusContent clone() {
            StimulusContent result = cloneConcreteContent();
            result.name = name;
            result.contentID = contentID;
            result.rect = rect;
            result.zIndex = zIndex;
            result.sizePx = sizePx;
            result.scale = scale;
            return result;
        }

        public StimulusContent copy() {
            StimulusContent copy = cloneConcreteContent();
            Assert.assert(copy.contentID != contentID, "incomplete copy");
            Assert.assert(copy.zIndex == BaseZIndex, "incomplete copy");
            copy.name = appendixFending(name);
            copy.rect = rect;
            copy.sizePx = sizePx;
            copy.scale = scale;

            copy.rect.x += 0.05;
            copy.rect.y += 0.05;
            return copy;
        }

        /// <summary>adds or changes a number to the appendix of the name to prevent the names from being equal</summary>
        /// <param name="input"></param>
        /// <returns>the input string with a number appended to its end</returns>
        private static string appendixFending(string input) {
            if (string.IsNullOrEmpty(input)) {
                return input;
            }
            // if there is already an appendix update this append number (generate it from the input)
            Match m = APPENDIX_MARKER_PATTERN.Match(input);
            if (m.Success) {
                int parsedMarker = int.Parse(m.Groups[APPENDIX_MARKER_NUMBER].Value,
                    NumberStyles.Integer);
                return string.Format("{0} \\ {1}", m.Groups[APPENDIX_MARKER_NAME], parsedMarker + 1);
            }
            // else append an increasing appendix
            return input + " \\ 1";
        }

        static StimulusContent() {
            APPENDIX_MARKER_NAME = "name";
            APPENDIX_MARKER_NUMBER = "number";
            APPENDIX_MARKER_PATTERN = new Regex(string.Concat(new[] {"^(?<", APPENDIX_MARKER_NAME, ">.*) \\\\ (?<", APPENDIX_MARKER_NUMBER, ">\\d+)$"}));
        }
    }

    [DataContract(Namespace = "braralio")]
    public abstract class StimulusContentDocument : StimulusContent {
        /// <summary>
        /// the rtf rich text document, kept as raw bytes so that it can easily be transmitted per DataContract
        /// in its raw format
        /// </summary>
        [DataMember(Name = "RawRTFData", IsRequired = true)]
        protected byte[] _rawRTFDocument;

        public override int BaseZIndex => DEFAULT_ZINDEX_ELEMENT;

        protected StimulusContentDocument(byte[] rawRTFData) => _rawRTFDocument = rawRTFData;

        /// <returns>
        /// the contents document in a format that wpf can read, set a new document with update()
        /// </returns>
        public System.Windows.Documents.FlowDocument makeFlowDocument() => FlowDocumentExtension.documentFromByteArray(_rawRTFDocument);

        /// <summary>
        /// updates the flow document
        /// </summary>
        /// <param name="newDocument"></param>
        /// <returns>true if the input document differed from the current one, false otherwise</returns>
        public bool update(System.Windows.Documents.FlowDocument newDocument) {
            byte[] newRTFFlowDocument = FlowDocumentExtension.toByteArray(newDocument);
            Assert.assert(newRTFFlowDocument != null, "could not convert document");

            bool changed;
            if (_rawRTFDocument != null) {
                changed = !_rawRTFDocument.SequenceEqual(newRTFFlowDocument);
            } else {
                changed = true;
            }

            _rawRTFDocument = newRTFFlowDocument;
            return changed;
        }
    }

    /// <summary>
    /// class for stimulus content that contains richly formatted text
    /// </summary>
    [DataContract(Namespace = "braralio")]
    public class StimulusContentText : StimulusContentDocument {
        public StimulusContentText(Rect2d rect, byte[] rawRTFData) : base(rawRTFData) {
            this.rect = rect;
            scale = new System.Windows.Point(1, 1);
        }

        /// <summary>
        /// spawns an initial text-placeholder instance
        /// </summary>
        /// <param name="rect"></param>
        /// <returns></returns>
        public static StimulusContentText createInitial(Rect2d rect) {
            System.Windows.Documents.FlowDocument flowDocument = new System.Windows.Documents.FlowDocument();
            System.Windows.Documents.Paragraph para = new System.Windows.Documents.Paragraph();
            para.Inlines.Add(new System.Windows.Documents.Run("Enter Text Here"));
            flowDocument.Blocks.Add(para);
            System.Windows.Documents.TextRange textRange = new System.Windows.Documents.TextRange(flowDocument.ContentStart, flowDocument.ContentEnd);
            textRange.ApplyPropertyValue(System.Windows.Documents.TextElement.FontFamilyProperty,
                new System.Windows.Media.FontFamily("Times New Roman"));
            textRange.ApplyPropertyValue(System.Windows.Documents.TextElement.FontSizeProperty, 22.0);
            StimulusContentText result = new StimulusContentText(rect, null);
            result.update(flowDocument);
            return result;
        }

        protected override StimulusContent cloneConcreteContent() =>
            new StimulusContentText(rect, _rawRTFDocument.ToArray());
    }
}
