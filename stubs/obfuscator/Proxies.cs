// Stand-in for the obfuscator's call proxies: holders that the obfuscator put in place of plain framework calls.
// Each does the plain operation it stands for.
using System;
using System.Globalization;
using System.IO;
using Windows.Media.MediaProperties;

public static class ApiDelegates
{
    public static class hq
    {
        public static object cbr(string s) => s?.Clone();
    }

    public static class TimeSpanComparer
    {
        public static bool cbd(TimeSpan a, TimeSpan b) => a <= b;
    }

    public static class StringJoiner
    {
        public static string byg(string format, params object[] args) => string.Format(format, args);
        public static string byj(string folder, string name) => Path.Combine(folder, name);
        public static string byf(string folder, string name) => Path.Combine(folder, name);
    }

    public static class StringFormatter
    {
        public static string cdo(string prefix, int index) => string.Concat(prefix, index);
    }

    public static class LineBuilder
    {
        public static string bxf(string text, string oldValue, string newValue) => text.Replace(oldValue, newValue);
    }
}

public static class CultureServices
{
    public static class ExceptionFormatter
    {
        public static readonly Func<Exception, string> cgp = e => e.ToString();

        public static string Invoke(Exception e) => cgp(e);
    }
}

public static class Streams
{
    public static class Uranium
    {
        public static StreamWriter cjk(string path) => new StreamWriter(path);
    }
}

public static class Fennel
{
    public static readonly Func<string, string> PathProvider = Path.GetFullPath;
}

public static class Begonia
{
    public static readonly Func<string> FolderProvider = () => Environment.CurrentDirectory;
}

public static class Garnet
{
    public static void byy(StreamWriter writer) => writer.Close();
}

public static class Willow
{
    public static readonly Func<string, bool> byo = string.IsNullOrWhiteSpace;
}

public static class Quartz
{
    public static readonly Func<string, int> bze = s => Convert.ToInt32(s, CultureInfo.InvariantCulture);
}

namespace core
{

    public static class Nutmeg
    {
        public static readonly Func<string, string, bool> Matcher = (text, token) => text.Contains(token, StringComparison.Ordinal);
    }

    public static class Vault
    {
        public static class Lithium
        {
            public static string buy(string[] parts) => string.Concat(parts);
        }
    }
}

namespace Inventory
{
    public static class Feverfew
    {
        public static Exception cmj() => new InvalidOperationException();
    }

    public static class Datura
    {
        public static Guid clk() => Guid.NewGuid();
    }

    public static class Quandong
    {
        public static readonly Func<string, Exception> clw = message => new InvalidDataException(message);
    }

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

namespace core.util
{
    public static class object_
    {
        public static string ToString_(object value) => value.ToString();
    }

    public static class Math_
    {
        public static double round(double value, int digits) => Math.Round(value, digits);
    }

    public static class MediaEncodingProperties_
    {
        public static string subtypeToString(IMediaEncodingProperties properties) => properties.Subtype;
    }

    public static class ExceptionFactory
    {
        public static Exception create(string message) => new InvalidDataException(message);
    }

    public static class Wrap
    {
        public static System.Windows.Media.Color Colors_activeBorder() => System.Windows.SystemColors.ActiveBorderColor;
    }
}
