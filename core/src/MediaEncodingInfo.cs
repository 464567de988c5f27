/*
 * Wraps a media encoding description and exposes its size, frame rate and aspect ratio as plain
 * numbers. Image and video encodings are recognised by type test, and any other kind yields zero
 * for the numeric properties. Describe builds on these properties and returns text only for video
 * encodings.
 */
using core.util;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Spreadsheet;
using System.Linq;
using System.Text;
using Windows.Media.MediaProperties;

class MediaEncodingInfo
{
    private IMediaEncodingProperties encoding;

    public MediaEncodingInfo(IMediaEncodingProperties encoding)
    {
        this.encoding = encoding;
    }

    /// <summary>
    /// Returns 0 for encodings that are neither image nor video, which also makes AspectRatio fall
    /// into its NaN case.
    /// </summary>
    public uint Width
    {
        get
        {
            if (encoding is ImageEncodingProperties)
            {
                return (encoding as ImageEncodingProperties).Width;
            }
            if (encoding is VideoEncodingProperties)
            {
                return (encoding as VideoEncodingProperties).Width;
            }

            return 0;
        }
    }

    public uint Height
    {
        get
        {
            if (encoding is ImageEncodingProperties)
            {
                return (encoding as ImageEncodingProperties).Height;
            }
            else if (encoding is VideoEncodingProperties)
            {
                return (encoding as VideoEncodingProperties).Height;
            }
            return 0;
        }
    }

    public uint FrameRate
    {
        get
        {
            if (encoding is VideoEncodingProperties)
            {
                // Integer division drops the fraction: 30000/1001 gives 29, and a zero denominator
                // gives 0 rather than throwing.
                return (encoding as VideoEncodingProperties).FrameRate.Denominator != 0 ?
                    (encoding as VideoEncodingProperties).FrameRate.Numerator / (encoding as VideoEncodingProperties).FrameRate.Denominator : 0;
            }
            return 0;
        }
    }

    public double AspectRatio
    {
        get
        {
            // Rounded to two places, so 1920x1080 gives 1.7777… then 1.78; a zero height gives
            // NaN, which rounding leaves as NaN.
            return System.Math.Round(Height != 0 ? (double)Width / (double)Height : double.NaN, 2);
        }
    }

    public IMediaEncodingProperties Encoding => encoding;

    public string Describe()
    {
        if (!(encoding is VideoEncodingProperties))
        {
            return string.Empty;
        }
        // Joins width, height, aspect ratio, frame rate and subtype in that order, each value
        // followed by a fixed brace-wrapped separator string, except the subtype at the end.
        return string.Concat(new string[] { Width.ToString(), "{d78e40e1-9fff-4d9c-b8ee-cfcc644a7eba}", Height.ToString(), "{01cdd525-ac69-463c-9cc6-f043d87e2f7b}", AspectRatio.ToString(), "{a8f83ec0-1783-4344-82ae-ad335530a7a2}", FrameRate.ToString(), "{23eced8f-47cd-41c6-b46b-af11ab656972}" , encoding.Subtype});
    }
}
