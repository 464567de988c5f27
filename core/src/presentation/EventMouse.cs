/*
 * Defines the pointer events of an experiment: a bare position, a click, a drag and a marker
 * placement, each created with no emitting node. Every type except the bare position becomes a
 * sample logged against the evaluating node, with its coordinates and details joined by slashes in
 * the detail text. The asserts check that no emitting node was set.
 */
using System;
using System.Linq;
using System.Windows;

using core.project;
using core.util;

namespace core.presentation {
    public class EventMouse : ExperimentEvent {
        public Point position { get; private set; }

        public EventMouse(Point pt) : base(null) {
            this.position = pt;
        }

        /// <summary>
        /// A bare position produces no sample, so callers get null for this type.
        /// </summary>
        public override EventSample createEventSample(Node evaluatingNode) {
            Assert.assert(emittingNode == null);
            return null;
        }
    }

    public class EventMouseClick : EventMouse {
        public System.Windows.Input.MouseButton mouseButton { get; private set; }
        public int clickCount { get; private set; }

        public EventMouseClick(System.Windows.Input.MouseButton mouseButton, int clickCount, Point pt) : base(pt) {
            this.mouseButton = mouseButton;
            this.clickCount = clickCount;
        }

        public override EventSample createEventSample(Node evaluatingNode) {
            Assert.assert(emittingNode == null);
            // For example, a single left click at (10, 20) gives "10/20/Left/1".
            return new EventSampleEvent(timestamp, evaluatingNode.id, evaluatingNode.version, "Mouse-Click", String.Format("{0}/{1}/{2}/{3}", position.X, position.Y, mouseButton, clickCount));
        }
    }

    public class EventMouseDrag : ExperimentEvent {
        public Point locationFrom { get; private set; }
        public Point locationTo { get; private set; }

        public EventMouseDrag(Point from, Point to) : base(null) {
            locationFrom = from;
            locationTo = to;
        }

        public override EventSample createEventSample(Node evaluatingNode) {
            Assert.assert(emittingNode == null);
            // The start point comes before the end point, so dragging from (1, 2) to (3, 4) gives
            // "1/2/3/4".
            return new EventSampleEvent(timestamp, evaluatingNode.id, evaluatingNode.version, "Mouse-Drag", String.Format("{0}/{1}/{2}/{3}", locationFrom.X, locationFrom.Y, locationTo.X, locationTo.Y));
        }
    }

    public class EventMarkerPosition : ExperimentEvent {
        public int index { get; private set; }
        public Point relPosition { get; private set; }
        public bool delete { get; private set; }

        public EventMarkerPosition(Point relPosition, int index, bool delete) : base(null) {
            this.index = index;
            this.relPosition = relPosition;
            this.delete = delete;
        }

        public override EventSample createEventSample(Node evaluatingNode) {
            Assert.assert(emittingNode == null);
            // The leading slash joins the position to the Delete or Update prefix, so deleting
            // marker 3 at (1, 0) gives "Delete/1/0/3".
            string pos = String.Format("/{0}/{1}/{2}", relPosition.X, relPosition.Y, index);
            return new EventSampleEvent(timestamp, evaluatingNode.id, evaluatingNode.version, "MarkerPosition", (delete ? "Delete" : "Update") + pos);
        }
    }
}
