/*
 * Parses and formats dates, ints and ordinal numbers for export. Required dates use the configured
 * export format and culture, and an absent date is DateTime.MinValue in memory and null as text.
 * Optional dates use invariant culture, and an absent date is null in memory and an empty string
 * as text.
 */
using System;

using System.Runtime.CompilerServices;

namespace core.util
{
    public static class FormatUtil
    {
        public static DateTime parseDate(string dateTimeString) {

            DateTime toReturn;

            // Both null and unparseable input become MinValue, which formatDate turns back into
            // null.
            if (dateTimeString == null)
                return DateTime.MinValue;

            try
            {
                toReturn = DateTime.ParseExact(dateTimeString, settings.Default.ExportDateTimeFormat, settings.Default.ExportFormatCulture);
            }
            catch
            {
                toReturn = DateTime.MinValue;
            }


            return toReturn;
        }

        public static int parseInt(this string intString)
        {
            // Unlike the date parsers, this throws on null or non-numeric input.
            return int.Parse(intString, System.Globalization.CultureInfo.InvariantCulture);
        }

        public static DateTime? parseDateOptional(this string dateTimeString)
        {

            DateTime? toReturn;

            try
            {
                // A null argument throws inside the try block, so it also yields null.
                toReturn = DateTime.Parse(dateTimeString, System.Globalization.CultureInfo.InvariantCulture);

            }
            catch
            {
                toReturn = null;
            }

            return toReturn;
        }

        public static string formatDate(DateTime dateTime) {

            if (dateTime == DateTime.MinValue)
                return null;

            return dateTime.ToString(settings.Default.ExportDateTimeFormat, settings.Default.ExportFormatCulture);

        }

        public static string formatDateOptional(DateTime? dateTime)
        {

            string toReturn;

            try
            {
                // A null date gives an empty string, and parseDateOptional turns that back into
                // null because parsing fails.
                toReturn = dateTime?.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty;

            }
            catch
            {
                toReturn = string.Empty; 
            }

            return toReturn;

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string toOrdinalString(int n)
        {

            // For example, 21 gives "21st", while 11 gives "11th" because the check n % 100 != 11
            // fails. Negative values have a negative remainder, so -1 gives "-1th".
            switch (n % 10)
            {
                case 1 when n % 100 != 11: return n + "st";
                case 2 when n % 100 != 12: return n + "nd";
                case 3 when n % 100 != 13: return n + "rd";
                default: return n + "th";

            }
        }

    }
}
