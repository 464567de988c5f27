/*
 * Holds the stimulus-space placement for a scan path control created by
 * FixationDataScanPathOverlay, which sets sizePx after construction. It cannot be cloned, and its
 * BaseZIndex of int.MaxValue - 1 stacks it above content with a lower z index.
 */
using core.project;
using core.util;
using core.vecmath;
using System;
using System.Windows;

namespace cydetra.gui.analysis
{
    public class StimulusContentFixationScanPath : StimulusContent
    {
        // ---------------------------------------------------------------------------------
        // Deep copy
        // ---------------------------------------------------------------------------------

        protected override StimulusContent cloneConcreteContent()
        {
            // The exception is thrown after the assertion, so cloning never returns a copy.
            Assert.fail("Do not clone this overlay content!");
            throw new System.InvalidOperationException();
        }

        // -- overrides ------------------------------------------------------------------
        
        public override int BaseZIndex => int.MaxValue - 1;

        // ---------------------------------------------------------------------------------
        // Constructor
        // ---------------------------------------------------------------------------------

        public StimulusContentFixationScanPath(Rect2d rect)
        {
            this.rect = rect;
            // A unit scale leaves the rectangle's extent unchanged.
            this.scale = new Point(1, 1);
        }
    }
}
