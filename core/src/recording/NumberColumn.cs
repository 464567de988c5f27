/*
 * Column that formats numbers with a fixed number of decimals from a chosen or current culture and
 * marks its cells as numeric.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Spreadsheet;
using core.util;
using System.Globalization;

namespace core.recording
{
    public class NumberColumn : TableExporter.Column
    {
        private NumberFormatInfo format_info;
        
        public NumberColumn(string str, int decimals = 0, CultureInfo culture = null) : base(str) {
            // The culture's format info is cloned, giving a writable copy, so setting the decimal
            // count neither fails on a read-only instance nor changes the culture's shared
            // settings.
            format_info = (NumberFormatInfo)(culture ?? CultureInfo.CurrentCulture).NumberFormat.Clone();
            format_info.NumberDecimalDigits = decimals;
        }
        
        public override string format(object? value) {
            if (value == null) {
                return "";
            }
            if (value is double) {
                double number = (double)value;
                // "F" takes its digit count from NumberDecimalDigits, so 2.5 with three decimals
                // gives "2.500".
                return number.ToString("F", format_info);
            }
            // Non-double values skip format_info and use their own ToString.
            return value.ToString();
        }
        
        public override EnumValue<CellValues> getDataType() {
            return new EnumValue<CellValues>(CellValues.Number);
        }
    }
}
