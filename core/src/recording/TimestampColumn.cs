/*
 * Converts TimePointUS cells to long for the base number formatting, and leaves null cells empty.
 */
using core.vecmath;
using core.recording;
using System;

namespace core.recording {
    public class TimestampColumn : NumberColumn {
        public TimestampColumn(string name, System.Globalization.CultureInfo culture = null) : base(name, 0, culture) {
        }
        public override string format(object value)
        {
            if (value == null) return String.Empty;
            // Any non-null value that is not a TimePointUS makes this cast throw.
            return base.format((long) (TimePointUS) value);
        }
    }
}
