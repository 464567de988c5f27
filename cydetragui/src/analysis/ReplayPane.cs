/*
 * Shows replayed gaze data over one stimulus node as overlay elements on a canvas. setOverlay
 * picks one visualization and copies its drag and resize flags into the element factory.
 * initAnalysisContent reads that overlay, so setOverlay must run before it. setStimulusNode loads
 * the node's own contents with dragging and resizing switched off. The last time interval is kept
 * so it can be reapplied after an element is dragged or resized. setAddMode arms a one-shot mode
 * in which the next canvas press creates a new AOI.
 */
using cydetra.gui.design;
using cydetra.gui.project;
using cydetra.gui.stimulus;
using System.Collections.Generic;
using System;
using core;
using core.engine;
using core.vecmath;
using core.project;
using core.util;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;

namespace cydetra.gui.analysis
{ 
    /// <summary>
    /// Pane for gaze data replay visualization related to the current selected stimulus
    /// </summary>
    class ReplayPane : BaseStimulusContentPane
    {
        public enum OverlayType
        {
            RAW, FIXATION, KPI, HEATMAP, LINECHART
        }
        private TimeSpan _tIntervalStart;
        private TimeSpan _tIntervalEnd;

        private OverlayBase _overlay;
        /// <summary>
        /// Flag indicating that the next click on the pannel should add a new AOI
        /// </summary>
        private bool _addAOI;

        public ReplayPane() : this(true, true, true)
        {
            // Both ends start at zero, so the stored interval is empty until setTimeInterval is
            // called.
            _tIntervalStart = TimeSpan.Zero;
            _tIntervalEnd = TimeSpan.Zero;
        }

        /// <summary>
        /// Elements are static and non-interactive but may change over time, because replay content
        /// is redrawn for each time interval.
        /// </summary>
        public ReplayPane(bool showAois, bool draggableCanvas, bool resizableCanvas) : base(draggableCanvas, resizableCanvas, new ReplayContentElementFactory
        {
            elementsAreDraggable = false,
            elementsAreResizable = false,
            elementsAreHitTestVisible = false,
            contentIsEditable = false,
            elementsAreInteractive = false,
            elementsMayChangeOverTime = true,
            showAOI = showAois
        })
        {
            
        }

        public void initAnalysisContent(IReadOnlyList<Recording> recordings, Dictionary<Recording, Brush> colorPalette)
        {
            var results = _overlay.visualize(recordings, activeNode, colorPalette, _initialSizePxConverter);
            // A null result from the overlay means there is nothing to add to the canvas.
            if (results == null) return;

            foreach (var (fe, content) in results)
            {
                var be = fe as BaseContentElement;
                addToCanvas(be, content);
            }
        }

        public void setTimeInterval(TimeSpan tStart, TimeSpan tEnd)
        {
            // tEnd must be strictly less than TimeSpan.MaxValue.
            Assert.assert(tEnd < TimeSpan.MaxValue);
            // The interval is stored so that onElementMove can reapply it after a drag or resize.
            _tIntervalStart = tStart;
            _tIntervalEnd = tEnd;

            nodeSetTimeInterval(_tIntervalStart, _tIntervalEnd);
        }

        public void setAddMode()
        {
            _addAOI = true;
        }

        public void setOverlay(OverlayType overlay)
        {
            switch (overlay)
            {
                case OverlayType.RAW:
                    _overlay = new RawDataScanPathOverlay();
                    break;
                case OverlayType.FIXATION:
                    _overlay = new FixationDataScanPathOverlay();
                    break;
                case OverlayType.KPI:
                    _overlay = new KPIOverlay();
                    break;
                case OverlayType.HEATMAP:
                    _overlay = new HeatMapOverlay();
                    break;
                case OverlayType.LINECHART:
                    _overlay = new LineChartOverlay();
                    break;
            }

            // These flags apply to elements the factory creates afterwards, such as overlay
            // elements added by initAnalysisContent.
            _elementFactory.elementsAreDraggable = _overlay.IsDraggable;
            _elementFactory.elementsAreResizable = _overlay.IsResizable;
        }

        public void setStimulusNode(NodeStimulus node, bool add4to3Lines)
        {
            updateActiveNode(node);
            // node contents keep the factory's own flags; setOverlay changes them for the overlay only
            _elementFactory.elementsAreDraggable = false;
            _elementFactory.elementsAreResizable = false;
            initNodeContent();
            if (add4to3Lines)
            {
                addHelperLines_4_3();
            }
        }

        protected override void onElementMove(object sender, ModifiableElement.CustomMoveEventArgs e)
        {
            // When the application is unlicensed, moves are ignored completely and the base
            // handler is not called.
            if (!ApplicationEngine.instance.isLicensed()) return;
            
            base.onElementMove(sender, e);
            // Past this point the code runs only while the base handler reports an active drag or
            // resize.
            if (!_isDragging && !_isResizing)
            {
                return;
            }

            Assert.assert(sender is ModifiableElement);
            var me = (ModifiableElement) sender;
            Assert.assert(me == this._contentToElementMap[me.stimulusContent]);     // we assume a 1 to 1 relationship

            // if AOI has a link to a kpi element we need to update the kpi element visualization
            if(me.stimulusContent is StimulusContentAoi aoiContent && aoiContent.kpiElement != null)
            {
                Assert.assert(aoiContent.kpiElement is KPIElement);
                // The AOI rect is converted with the initial-size converter, the same one the
                // overlays receive, so the KPI element is placed in matching pixel space.
                var size = _initialSizePxConverter.toPx(aoiContent.rect);
                (aoiContent.kpiElement as KPIElement).AddAOIPosition(size);
            }
            
            // Reapplying the stored interval redraws time-dependent elements against the moved or
            // resized AOI.
            nodeSetTimeInterval(_tIntervalStart, _tIntervalEnd);
        }

        protected override void onPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (_addAOI) 
            {
                // Add mode is cleared first, so each setAddMode call creates at most one AOI.
                _addAOI = false;
                // The press position is converted from current canvas pixels to stimulus
                // coordinates before the AOI rectangle is built, with fixed 0.5 values for its
                // last two arguments.
                Point2d center = _currentSizePxConverter.toS((Point2d)e.GetPosition(_stimulusCanvas));
                Rect2d rect = new Rect2d(center.x, center.y, 0.5, 0.5);
                var aoi = new StimulusContentAoi(rect, activeNode.getNextAOIID());
                addStimulusContent(aoi);
                // Marking the event handled stops the press from reaching elements under the
                // cursor.
                e.Handled = true;
            }else if (Mouse.DirectlyOver == _stimulusCanvas) {
                // click on empty canvas area clears selection on all elements, do not forward message
                setActiveContentElement(null);
                e.Handled = true;
            }
        }
        
        protected override void onElementMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Assert.assert(activeNode != null);
            setActiveContentElement(sender as ModifiableElement);
            Assert.assert(activeElement != null);
            // Only AOI content has its child enabled on double-click; other content is just made
            // the active element.
            if(activeElement.stimulusContent is StimulusContentAoi)
            {
                activeElement.child.enable();
            }
        }
    }
}
