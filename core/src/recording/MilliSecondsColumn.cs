/*
 * Number column for time values, converting a TimeSpan or DurationUS to total milliseconds and
 * formatting it through the base class with three decimals.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Spreadsheet;
using core.util;
using core.vecmath;
using System;

namespace core.recording
{
    public class MilliSecondsColumn : NumberColumn
    {
        public MilliSecondsColumn(string str, System.Globalization.CultureInfo culture = null) : base(str, 3, culture) {
        }
        
        public override string format(object? value) {
            if (value == null) {
                return "";
            }
            TimeSpan span;
            if (value is TimeSpan) {
                TimeSpan ts = (TimeSpan)value;
                span = ts;
            }
            else {
                // Anything that is not a TimeSpan is expected to be a DurationUS; the cast that
                // follows depends on that.
                Assert.assert(value is DurationUS);
                DurationUS duration = (DurationUS)value;
                span = (TimeSpan)duration;
            }
            // Passing a double makes the base format apply its fixed-point pattern, so 1.5 ms
            // becomes "1.500".
            double msecs = span.TotalMilliseconds;
            return base.format(msecs);
        }
    }
}
