// Stand-in for the Lab Streaming Layer binding (LSL), which is not served as a package.
// Streams come from devices on a network; this stand-in finds the streams there are, and on this
// machine there are none, so resolve_streams returns an empty array. The types are in the global
// namespace so that `LSL.resolve_streams` binds to the class (the real binding's namespace LSL would not).
using System.Xml.Linq;

public enum processing_options_t
{
    proc_none = 0
}

public static class LSL
{
    /// <summary>Lists the streams visible on the network within waitTime seconds: none here.</summary>
    public static StreamInfo[] resolve_streams(double waitTime)
    {
        return new StreamInfo[0];
    }
}

public class StreamInfo
{
    private readonly string name, type, channel_format, source_id;
    private readonly int channel_count;
    private readonly double nominal_srate;

    internal StreamInfo(string name, string type, int channel_count, double nominal_srate, string channel_format, string source_id)
    {
        this.name = name;
        this.type = type;
        this.channel_count = channel_count;
        this.nominal_srate = nominal_srate;
        this.channel_format = channel_format;
        this.source_id = source_id;
    }

    /// <summary>The stream description as XML; the children of &lt;info&gt; start with name, type,
    /// channel_count, nominal_srate, channel_format and source_id.</summary>
    public string as_xml()
    {
        return new XDocument(new XElement("info",
            new XElement("name", name),
            new XElement("type", type),
            new XElement("channel_count", channel_count),
            new XElement("nominal_srate", nominal_srate),
            new XElement("channel_format", channel_format),
            new XElement("source_id", source_id))).ToString();
    }
}

public class StreamInlet
{
    private readonly StreamInfo streamInfo;

    public StreamInlet(StreamInfo info, int max_buflen, int max_chunklen, bool recover, processing_options_t postproc_flags)
    {
        streamInfo = info;
    }

    public StreamInfo info(double timeout)
    {
        return streamInfo;
    }

    /// <summary>No device sends samples here.</summary>
    public int samples_available()
    {
        return 0;
    }

    /// <summary>Returns the sample's timestamp in seconds, or 0 on timeout (always, as nothing is sent).</summary>
    public double pull_sample(double[] sample, double timeout)
    {
        return 0.0;
    }
}
