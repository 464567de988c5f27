/*
 * Splits a reply text into trimmed key/value pairs once, at construction, then serves typed
 * lookups over them. Each getter either requires the key and throws when it is absent, or returns
 * a supplied alternative when the key is missing.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Inventory;

namespace core.licenses
{
    public class Parser
    {
        public class ParsingException : Exception
        {
            public ParsingException(string message) : base(message) { }
        }
        private string responseText;
        public string response { get { return responseText; } }

        private Dictionary<string, string> values;

        /// <summary>Takes the server's reply: its status, then one "key=value" per line.</summary>
        public Parser(string response)
        {
            responseText = response;
            values = new Dictionary<string, string>();
            foreach (string line in response.Split('\n'))
            {
                // Splitting at the first '=' lets values hold '=': "a = b=c" gives key "a", value
                // "b=c". Lines with no '=', or starting with it, are skipped, and a repeated key
                // keeps its last value.
                int i = line.IndexOf('=');
                if (i > 0)
                    values[line.Substring(0, i).Trim()] = line.Substring(i + 1).Trim();
            }
        }
        public string getString(string key, string altenative = null)
        {
            string s;
            // With no alternative the key is required, and the dictionary indexer throws when it
            // is absent.
            if (altenative == null)
                return values[key];
            return (values.TryGetValue(key, out s)) ? s : altenative;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool getBoolean(string key, string trueValue, string falseValue)
        {
            string t;
            t = values[key];

            // Matching is exact and case-sensitive.
            if (t == trueValue) return true;
            if (t == falseValue) return false;

            throw new ParsingException("Parsing Exception : unknown value :{" + trueValue + " || " + falseValue + "} is expected but " + t + " was returned");
        }

        public int getInteger(string key, int? alternative = null) {
            string v;
            if (alternative == null)
                return Int32.Parse(values[key]);
            // The alternative covers only a missing key; a present non-numeric value still makes
            // Int32.Parse throw.
            return values.TryGetValue(key, out v) ? Int32.Parse(v) : (int)alternative;
        }

        public DateTime getDateTime(string key, DateTime? alternative = null)
        {
            if (alternative == null)
                return parseDate(values[key]);
            return getDateTimeNullable(key) ?? (DateTime)alternative;
        }

        public DateTime? getDateTimeNullable(string key)
        {
            string v;
            return (values.TryGetValue(key, out v)) ? (DateTime?)parseDate(v) : null;
        }

        private DateTime parseDate(string a)
        {
            // The text goes through Cumin.clz, then Fescue.cqd, and the DateTime property of that
            // result is returned.
            return Fescue.cqd.Invoke(Cumin.clz.Invoke(a)).DateTime;
        }
    }
}
