/*
 * Content entry for the heat map image, named "HeatMap" and placed with the given rectangle and
 * pixel size. It cannot be cloned and sits at z index int.MaxValue - 1.
 */
using core.project;
using core.util;
using core.vecmath;
using System;
using System.Windows;

namespace cydetra.gui.analysis {
	class StimulusContentHeatmap : StimulusContent {
		public override int BaseZIndex => int.MaxValue - 1;

        protected override StimulusContent cloneConcreteContent() {
            Assert.fail("Do not clone a content heatmap!");
            throw new InvalidOperationException();
        }

		public StimulusContentHeatmap( Rect2d customContentAspect, Size customContentSize ) {
			this.name = "HeatMap";
			this.rect = customContentAspect;
			this.sizePx = customContentSize;
		}
    }
}
