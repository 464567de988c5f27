/*
 * Shows a collapsible group node on the editor canvas that stacks child nodes in subNodesPanel
 * under a header row with input and output connectors. The expanded flag is kept in a per-node
 * settings entry, keyed by nodeID and loaded in onLoaded. Until that entry exists, attachNode,
 * removeNode and addHeight change no height. Resizer clicks flip the flag and animate the node's
 * Height between the header height and a height that fits every child. Hover and active
 * highlighting pick brushes from a list of three, filled in the constructor.
 */
using core.diagnostics;
using core.settings;
using core.util;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace cydetra.gui.design
{
    public partial class GraphEditorRandomizerNode : GraphEditorNode
    {
        #region member
        /// <summary>
        /// Backs nodeName and is bound by NodeNameLabel in the XAML.
        /// </summary>
        public static readonly DependencyProperty nodeNameProperty =
            DependencyProperty.Register("nodeNameBinding", typeof(string),
            typeof(GraphEditorRandomizerNode),
            new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Holds nodeID as a string so NodeIDLabel can bind to it; the nodeID property converts in
        /// both directions.
        /// </summary>
        public static readonly DependencyProperty nodeIDProperty =
            DependencyProperty.Register("nodeIDBinding", typeof(string),
            typeof(GraphEditorRandomizerNode),
            new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty iconUriProperty =
            DependencyProperty.Register("iconUriBinding", typeof(Uri),
            typeof(GraphEditorRandomizerNode),
            new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Persisted expanded flag for this node. It stays null until onLoaded finds a nonempty
        /// nodeID.
        /// </summary>
        private NumericEntry _isExpandedEntry = null;

        #endregion member

        #region constructor
        public GraphEditorRandomizerNode() : base()
        {
            InitializeComponent();

            // Because of this, onLoaded skips loading settings unless the caller sets a real
            // nodeID before the node is loaded.
            nodeID = Guid.Empty;

            // Clicks anywhere on the node start, track and end dragging.
            MouseDown += onDragAreaMouseDown;
            MouseUp += onDragAreaMouseUp;
            MouseMove += onDragAreaMouseMove;

            // Order matters: index 0 is the normal fill, 1 the active fill and 2 the active hover
            // border. The style methods read the brush at _interactionBrushIndex and the one after
            // it.
            _interactionBrushes.Add(FindResource("NodeColorLightBlue") as Brush);
            _interactionBrushes.Add(FindResource("NodeColorLightBlueMouseHover") as Brush);
            _interactionBrushes.Add(FindResource("NodeColorLightBlueMouseClick") as Brush);
            Assert.assert(_interactionBrushes.Count == 3);

            NodeIDLabel.Visibility = Visibility.Collapsed;
        }
        #endregion constructor

        #region properties

        public override string nodeName
        {
            get { return (string)GetValue(nodeNameProperty); }
            set { SetValue(nodeNameProperty, value); }
        }

        public override Guid nodeID
        {
            // Guid.Parse throws if the stored string is null or not a GUID; the constructor stores
            // Guid.Empty so the first read can parse.
            get { return Guid.Parse((string)GetValue(nodeIDProperty)); }
            set { SetValue(nodeIDProperty, value.ToString()); }
        }

        public override Uri iconUri
        {
            get { return (Uri)GetValue(iconUriProperty); }
            set { SetValue(iconUriProperty, value); }
        }

        public override bool isEditable
        {
            get { return true; }
        }

        public override bool isRemovable
        {
            get { return true; }
        }

        public bool isExpanded
        {
            // Throws NullReferenceException if read before onLoaded has created the entry.
            get { return _isExpandedEntry.asBoolean; }
        }
        #endregion properties

        #region public interfaces

        public void attachNode(GraphEditorGenericNode node)
        {
            Assert.assert(false == subNodesPanel.Children.Contains(node));
            // The child is added, then the node resizes to fit the new child count.
            subNodesPanel.Children.Add(node);
            animateChildVisibility();
        }

        public void removeNode(GraphEditorNode node)
        {
            Assert.assert(true == subNodesPanel.Children.Contains(node));
            subNodesPanel.Children.Remove(node);
            animateChildVisibility();
        }
        #endregion public interfaces

        protected override void addOutputConnector(GraphEditorNodeConnector output)
        {
            outputpanel.Children.Add(output);
        }

        protected override void addInputConnector(GraphEditorNodeConnector output)
        {
            inputpanel.Children.Add(output);
        }

        protected override void addResizer(ResizeNodeControl resizer)
        {
            // The same handler is added each time a resizer is attached, so two resizers toggle
            // the flag twice per click only if both raise it.
            resizer.ResizerClick += onResizerClick;
            resizerPanel.Children.Add(resizer);
        }

        private void onResizerClick(object sender, RoutedEventArgs e)
        {
            // The flag is written to the settings entry first, so animateChildVisibility and later
            // loads both see the new state.
            _isExpandedEntry.set(!_isExpandedEntry.asBoolean);

            animateChildVisibility();
        }

        public Vector getOffset(GraphEditorNode child)
        {
            // Children sit one below the other under the header. For example, the child at index 2
            // is placed at VisibleNodeHeight + 2 * NodeHeight * ShrinkNodeScale. A node not in the
            // panel gets a zero offset.
            int index = subNodesPanel.Children.IndexOf(child);
            if (0 <= index)
            {
                return new Vector(0.0f
                    , DesignSettings.VisibleNodeHeight + index * DesignSettings.NodeHeight * DesignSettings.ShrinkNodeScale);
            }
            return new Vector(0.0f, 0.0f);
        }

        public void addHeight(double offsetY, bool animation = true)
        {
            // A collapsed node, or one whose state is not loaded yet, keeps its height.
            if (null == _isExpandedEntry
                || false == isExpanded)
            {
                return;
            }

            if (animation)
            {
                // The result is clamped between the expanded height and that height plus one
                // scaled child slot and offset. For example, with NodeHeight 40, scale 0.5, offset
                // 10 and 2 children, minHeight is 90 and the maximum is 120. ActualHeight 100 with
                // offsetY 60 gives 130, which is clamped to 120.
                double minHeight = DesignSettings.NodeHeight
                    + subNodesPanel.Children.Count * DesignSettings.NodeHeight * DesignSettings.ShrinkNodeScale
                    + DesignSettings.VisibleNodeHeightOffset;

                double height = Math.Clamp(ActualHeight + (offsetY * DesignSettings.ShrinkNodeScale), minHeight
                    , minHeight + DesignSettings.NodeHeight * DesignSettings.ShrinkNodeScale + DesignSettings.VisibleNodeHeightOffset);

                var storyboard = new Storyboard();
                storyboard.AutoReverse = false;
                var animation1 = new DoubleAnimation();
                animation1.Duration = DesignSettings.ShrinkAnimationDuration;
                animation1.From = ActualHeight;
                animation1.To = height;
                storyboard.Children.Add(animation1);
                Storyboard.SetTargetProperty(animation1, new PropertyPath(HeightProperty));
                Storyboard.SetTarget(animation1, this);
                storyboard.Begin();
            }
            else
            {
                // Unlike the animated branch, this adds the raw offsetY with no scaling or
                // clamping.
                BeginAnimation(HeightProperty, null);
                Height = ActualHeight + offsetY;
            }
        }

        private void expandChilds()
        {
            Assert.assert(null != _isExpandedEntry);
            foreach (var child in subNodesPanel.Children)
            {
                Assert.assert(child is GraphEditorNode);
                (child as GraphEditorNode).Visibility = (isExpanded ? Visibility.Visible : Visibility.Hidden);
            }
        }

        private void animateChildVisibility(bool animation = true)
        {
            if (null == _isExpandedEntry)
            {
                return;
            }

            // Expanded height is the header plus one scaled slot per child plus an offset;
            // collapsed height is the header only.
            double height = isExpanded ? DesignSettings.NodeHeight
                    + subNodesPanel.Children.Count * DesignSettings.NodeHeight * DesignSettings.ShrinkNodeScale
                    + DesignSettings.VisibleNodeHeightOffset : DesignSettings.NodeHeight;
            if (animation)
            {
                // On collapse, children are hidden before the node shrinks, so they never draw
                // past the shrinking border.
                if (false == isExpanded)
                {
                    expandChilds();
                }

                var storyboard = new Storyboard();
                storyboard.AutoReverse = false;
                var animation1 = new DoubleAnimation();
                animation1.Duration = DesignSettings.ShrinkAnimationDuration;
                animation1.From = ActualHeight;
                animation1.To = height;
                Storyboard.SetTargetProperty(animation1, new PropertyPath(HeightProperty));
                Storyboard.SetTarget(animation1, this);
                storyboard.Children.Add(animation1);

                // On expand, children become visible only once the node has finished growing.
                storyboard.Completed += (object o, EventArgs s) =>
                {
                    if (isExpanded)
                    {
                        expandChilds();
                    }
                };
                storyboard.Begin();
            }
            else
            {
                // Used for the first layout in onLoaded, where the saved state is applied at once.
                expandChilds();

                Height = isExpanded ? height : DesignSettings.NodeHeight;
            }
        }

        public override SnapPositionInfo getSnapOnInfo()
        {
            Point loc = new Point(Canvas.GetLeft(this), Canvas.GetTop(this));
            // The snap point lies at the node's right edge, level with the bottom of the header
            // row, relative to its top-left canvas position. The snap range is half the node's
            // width and height.
            Vector offset = new Vector(ActualWidth, DesignSettings.NodeHeight);
            Vector size = new Vector(ActualWidth, ActualHeight);
            Vector range = new Vector(ActualWidth / 2, ActualHeight / 2);

            return new SnapPositionInfo() { location = loc, snap = offset, snapRange = range, container = this, size = size };
        }

        public override void setDefaultStyle()
        {
            Assert.assert(_interactionBrushes.Count > _interactionBrushIndex + 1);
            // With index 0, hover shows brush 1 and no hover shows brush 0.
            _interactionBrushIndex = 0;

            MainGrid.Background = _interactionBrushes[_interactionBrushIndex];
            if (this.IsMouseOver)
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
            // With index 1, hover shows brush 2 and no hover shows brush 1.
            _interactionBrushIndex = 1;

            MainGrid.Background = _interactionBrushes[_interactionBrushIndex];
            if (this.IsMouseOver)
            {
                ShadowBorder.BorderBrush = _interactionBrushes[_interactionBrushIndex + 1];
            }
            else
            {
                ShadowBorder.BorderBrush = _interactionBrushes[_interactionBrushIndex];
            }
        }

        private void onLoaded(object sender, RoutedEventArgs e)
        {
            Logging.info(this, LogTag.UI, nodeID.ToString());

            if (Guid.Empty != nodeID)
            {
                var nodeSetting = GlobalSettings.getSetting(nodeID);

                // If the entry is missing, it is created and set to expanded, so new nodes start
                // open.
                _isExpandedEntry = nodeSetting.get<NumericEntry>("IsExpanded");
                if (null == _isExpandedEntry)
                {
                    _isExpandedEntry = nodeSetting.getOrCreate<NumericEntry>("IsExpanded");
                    _isExpandedEntry.set(true);
                }

                // Applied without animation so the saved layout shows immediately on load.
                animateChildVisibility(false);
            }
        }

        private void onUnloaded(object sender, RoutedEventArgs e)
        {
            Logging.info(this, LogTag.UI, nodeID.ToString());
        }

        private void onMainGridMouseEnter(object sender, MouseEventArgs e)
        {
            Assert.assert(_interactionBrushes.Count > _interactionBrushIndex + 1);
            // The hover border is the brush one past the current style index.
            ShadowBorder.BorderBrush = _interactionBrushes[_interactionBrushIndex + 1];
        }

        private void onMainGridMouseLeave(object sender, MouseEventArgs e)
        {
            Assert.assert(_interactionBrushes.Count > _interactionBrushIndex);
            ShadowBorder.BorderBrush = _interactionBrushes[_interactionBrushIndex];
        }
    }
}
