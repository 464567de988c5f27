/*
 * A node box for the graph editor that keeps its name, id and icon in dependency properties, which
 * the XAML labels and image bind to by name. The constructor wires the drag mouse events, loads
 * four brushes from application resources and hides the id label. Input and output connectors are
 * stacked in the left and right panels. The two style methods choose a base brush index, and the
 * mouse enter and leave handlers read that index to colour the border while the pointer is over
 * the node.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using core.diagnostics;
using core.util;

namespace cydetra.gui.design
{
    public partial class GraphEditorGenericNode : GraphEditorNode
    {
        /// <summary>
        /// Registered as "nodeNameBinding", the path the name label binds to, so setting nodeName
        /// updates the label.
        /// </summary>
        public static readonly DependencyProperty nodeNameProperty =
            DependencyProperty.Register("nodeNameBinding", typeof(string), typeof(GraphEditorGenericNode),
                new FrameworkPropertyMetadata(null));

        /// <summary>
        /// The id is kept as text so the hidden label can show it; nodeID converts between Guid and
        /// string.
        /// </summary>
        public static readonly DependencyProperty nodeIDProperty =
            DependencyProperty.Register("nodeIDBinding", typeof(string), typeof(GraphEditorGenericNode),
                new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty iconUriProperty =
            DependencyProperty.Register("iconUriBinding", typeof(Uri), typeof(GraphEditorGenericNode),
                new FrameworkPropertyMetadata(null));

        
        /// <summary>
        /// These are set only through init, and the overrides below expose them read-only.
        /// </summary>
        private bool _isEditable;
        private bool _isRemovable;
        

        public override string nodeName
        {
            get { return (string) GetValue(nodeNameProperty); }
            set { SetValue(nodeNameProperty, value); }
        }

        public override Guid nodeID
        {
            // The stored text is parsed on every read, so a value must already be stored; the
            // constructor stores the text of Guid.Empty for this.
            get { return Guid.Parse((string) GetValue(nodeIDProperty)); }
            set { SetValue(nodeIDProperty, value.ToString()); }
        }

        public override Uri iconUri
        {
            get
            {
                return (Uri) GetValue(iconUriProperty);
            }
            set
            {
                SetValue(iconUriProperty, value);
            }
        }

        public override bool isEditable => _isEditable;
        public override bool isRemovable =>  _isRemovable; 


        public GraphEditorGenericNode()
        {
            InitializeComponent();
            // Lets nodeID be read before a caller assigns the real id.
            nodeID = Guid.Empty;
            MouseDown += onDragAreaMouseDown;
            MouseUp += onDragAreaMouseUp;
            MouseMove += onDragAreaMouseMove;

            // Order matters: brush 0 is the normal background, 1 its hover variant, 2 the active
            // background and 3 its hover variant. The style methods choose base 0 or 2, and a
            // hovered border uses base plus 1.
            _interactionBrushes.Add(FindResource("MainApplicationBGBrush") as Brush);
            _interactionBrushes.Add(FindResource("MainApplicationMouseOverBGBrush") as Brush);
            _interactionBrushes.Add(FindResource("MenuButtonActiveColor") as Brush);
            _interactionBrushes.Add(FindResource("MenuButtonActiveColorMouseHover") as Brush);
            
            Assert.assert(_interactionBrushes.Count == 4);
            
            
            // Hidden rather than collapsed, so the id label keeps its space in the layout without
            // showing.
            NodeIDLabel.Visibility = Visibility.Hidden;

        }

        // API

        public void init(bool isEditable, bool isRemovable)
        {
            _isEditable = isEditable;
            _isRemovable = isRemovable;
        }

        protected override void addOutputConnector(GraphEditorNodeConnector output)
        {
            outputpanel.Children.Add(output);
        }

        protected override void addInputConnector(GraphEditorNodeConnector output)
        {
            inputpanel.Children.Add(output);
        }

        /// <summary>
        /// The resizer is never added to the visual tree, so it does not appear on this node.
        /// </summary>
        protected override void addResizer(ResizeNodeControl resizer)
        {
            // dummy
        }

        public override void setDefaultStyle()
        {
            Assert.assert(_interactionBrushes.Count > _interactionBrushIndex + 1);
            // With base 0 the background is brush 0, and the border is brush 1 when hovered or
            // brush 0 otherwise.
            _interactionBrushIndex = 0;
            MainGrid.Background = _interactionBrushes[_interactionBrushIndex];
            if (IsMouseOver)
            {
                ShadowBorder.BorderBrush = _interactionBrushes[_interactionBrushIndex + 1];
            }
            else
            {
                ShadowBorder.BorderBrush = _interactionBrushes[_interactionBrushIndex];
            }
        }

        public override void setActivateStyle()
        {
            Assert.assert(_interactionBrushes.Count > _interactionBrushIndex + 1);
            // With base 2 the background is brush 2, and the border is brush 3 when hovered or
            // brush 2 otherwise.
            _interactionBrushIndex = 2;
            MainGrid.Background = _interactionBrushes[_interactionBrushIndex];
            if (IsMouseOver)
            {
                ShadowBorder.BorderBrush = _interactionBrushes[_interactionBrushIndex + 1];
            }
            else
            {
                ShadowBorder.BorderBrush = _interactionBrushes[_interactionBrushIndex];
            }
        }


        // UI Callback

        private void onLoaded(object sender, RoutedEventArgs e)
        {
            Logging.info(this, LogTag.LIFECYCLE, nodeID.ToString());
        }

        private void onUnloaded(object sender, RoutedEventArgs e)
        {
            Logging.info(this, LogTag.LIFECYCLE, nodeID.ToString());
        }

        private void onMainGridMouseEnter(object sender, MouseEventArgs e)
        {
            Assert.assert(_interactionBrushes.Count > _interactionBrushIndex+1);
            // Only the border changes on hover; the background keeps the brush for the current
            // base.
            ShadowBorder.BorderBrush = _interactionBrushes[_interactionBrushIndex+1];
        }

        private void onMainGridMouseLeave(object sender, MouseEventArgs e)
        {
            Assert.assert(_interactionBrushes.Count > _interactionBrushIndex);
            ShadowBorder.BorderBrush = _interactionBrushes[_interactionBrushIndex];
        }
    }
}
