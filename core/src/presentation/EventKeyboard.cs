/*
 * Captures a key press, with an optional modifier key and its text form, as an event with no
 * emitting node, and logs it against whichever node evaluates it.
 */
using System;
using System.Windows;
using System.Windows.Input;

using core.project;
using core.util;

namespace core.presentation {
    public class EventKeyboard : ExperimentEvent {
        public Key key { get; private set; }
        public Key controlKey { get; private set; }
        public String unicodeRepresentation { get; private set; }

        /// <summary>
        /// Key.None stands in as the modifier when none is held.
        /// </summary>
        public EventKeyboard(Key key, String unicodeRepresentation) : this(key, Key.None, unicodeRepresentation) {
        }

        public EventKeyboard(Key key, Key controlKey, String unicodeRepresentation) : base(null) {
            this.key = key;
            this.controlKey = controlKey;
            this.unicodeRepresentation = unicodeRepresentation;
        }

        public override EventSample createEventSample(Node evaluatingNode) {
            Assert.assert(emittingNode == null);

            // The modifier is listed before the key, so a plain press still logs Key.None first;
            // the text form is not part of the sample.
            return new EventSampleEvent(timestamp, evaluatingNode.id, evaluatingNode.version, "Keyboard", ParseUtil.toString(new Key[] { controlKey, key }));
        }
    }
}
