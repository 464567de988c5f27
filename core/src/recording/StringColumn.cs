/*
 * Column that writes string values unchanged and marks its cells as text, with null written as an
 * empty string.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Spreadsheet;
using core.util;
using System;

namespace core.recording
{
    public class StringColumn : TableExporter.Column
    {
        public StringColumn(string str) : base(str) {
        }
        
        public override string format(object? value) {
            // Values that are neither null nor a string are ruled out here, before the cast below.
            Assert.assert(value == null || value is string);
            string? str = (string?)value;
            if (str == null) {
                str = "";
            }
            return str;
        }
        
        public override EnumValue<CellValues> getDataType() {
            return new EnumValue<CellValues>(CellValues.String);
        }
    }
}
