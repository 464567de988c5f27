// Stand-in for the obfuscator's call proxies: holders that the obfuscator put in place of plain framework calls.
// Each does the plain operation it stands for.
using System;
using System.Globalization;

public static class CultureServices
{
    public static class ExceptionFormatter
    {
        public static readonly Func<Exception, string> cgp = e => e.ToString();

        public static string Invoke(Exception e) => cgp(e);
    }
}

namespace core
{
    public static class Nutmeg
    {
        public static readonly Func<string, string, bool> Matcher = (text, token) => text.Contains(token, StringComparison.Ordinal);
    }
}

namespace Inventory
{
    public static class Cumin
    {
        public static readonly Func<string, long> clz = s => long.Parse(s, CultureInfo.InvariantCulture);
    }

    public static class Fescue
    {
        public static readonly Func<long, DateTimeOffset> cqd = DateTimeOffset.FromUnixTimeSeconds;
    }
}

namespace gfx
{
    public static class StringUtils
    {
        public static bool isNullOrWhiteSpace(string s) => string.IsNullOrWhiteSpace(s);
    }
}

namespace core.exceptions
{
    public static class ExceptionBuilder
    {
        public static ArgumentOutOfRangeException buildArgumentOutOfRangeException(string paramName) => new ArgumentOutOfRangeException(paramName);
    }
}
