/*
 * Defines the contract for analysis overlays: each reports whether its elements can be dragged or
 * resized, and turns the recordings of a stimulus node into a map from WPF elements to the
 * stimulus content that positions them.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using core.project;
using core.vecmath;

namespace cydetra.gui.analysis {
    public abstract class OverlayBase {
        public abstract bool IsDraggable { get; }
        public abstract bool IsResizable { get; }
        public abstract Dictionary<FrameworkElement, StimulusContent> visualize(IReadOnlyList<Recording> recordings, NodeStimulus node, Dictionary<Recording, Brush> color, PxConverter stimulusPxConverter);
    }

    public class OverlayPaneScanPath : OverlayBase {
        public override bool IsDraggable {
            get { return false; }
        }

        public override bool IsResizable {
            get { return false; }
        }

        /// <summary>
        /// Always returns null rather than a dictionary.
        /// </summary>
        public override Dictionary<FrameworkElement, StimulusContent> visualize(IReadOnlyList<Recording> recordings, NodeStimulus node, Dictionary<Recording, Brush> color, PxConverter stimulusPxConverter) {
            var firstPreprocessedData = recordings[0].preprocessedData;

            return null;
        }
    }
}
