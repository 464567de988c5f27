/*
 * Holds one recording: its name, directory, date, duration, version and event markers, plus
 * eye-tracking or LSL sample data and the result of event detection. The constructor stores the
 * given objects, draws a random Id and starts unserialized. preprocess runs event detection on the
 * eye-tracking data and clears the serialized flag; setSerialized sets it again. The nested
 * Formatted class turns a recording into display strings. getTimeInterval uses the event markers
 * to find the time span of one stimulus node.
 */
using core.eventdetection;
using core.sensors;
using core.util;
using core.vecmath;
using System.Runtime.CompilerServices;
using System.Collections.Generic;

namespace core.project
{
  public partial class Recording
  {
    private List<EventSample> _event_samples;
    private string _name;
    private int _id;
    private string _directory;
    private System.DateTime _record_date;
    private System.TimeSpan _duration;
    private int _version;
    private DataEL _eye_tracking_data;
    private DataLSL _lsl_data;
    private ETPreprocessedData _preprocessed_data;

    /// <summary>
    /// False after construction and after each successful preprocess; only setSerialized sets it to
    /// true.
    /// </summary>
    private bool _is_serialized;

    public string Name
    {
      get { return _name; }
      private set { _name = value; }
    }

    public int Id
    {
      get { return _id; }
      private set { _id = value; }
    }

    public string name => Name;

    public int id => Id;

    public string directory
    {
      get { return _directory; }
      private set { _directory = value; }
    }

    public System.DateTime recordDate
    {
      get { return _record_date; }
      private set { _record_date = value; }
    }

    public System.TimeSpan duration
    {
      get { return _duration; }
      private set { _duration = value; }
    }

    public int version
    {
      get { return _version; }
      private set { _version = value; }
    }

    public DataEL eyeTrackingData
    {
      get { return _eye_tracking_data; }
      private set { _eye_tracking_data = value; }
    }

    public DataLSL lslData
    {
      get { return _lsl_data; }
      private set { _lsl_data = value; }
    }

    public ETPreprocessedData preprocessedData
    {
      get { return _preprocessed_data; }
      private set { _preprocessed_data = value; }
    }

    public bool isSerialized
    {
      get { return _is_serialized; }
      private set { _is_serialized = value; }
    }

    public IReadOnlyList<EventSample> events
    {
      // AsReadOnly gives a read-only view over the stored list, so callers cannot change it but do
      // see later changes to it.
      get { return _event_samples.AsReadOnly(); }
    }

    public partial class Formatted
    {
      private string _name;
      private string _date;
      private string _invariant_date;
      private string _duration;
      private string _version;
      private string _resolution;
      private string _resolution_x;
      private string _resolution_y;
      private string _monitor_size;
      private string _sampling_rate;
      private string _sample_count;

      public string Name
      {
        get { return _name; }
        private set { _name = value; }
      }

      public string Date
      {
        get { return _date; }
        private set { _date = value; }
      }

      public string invariantDate
      {
        get { return _invariant_date; }
        private set { _invariant_date = value; }
      }

      public string duration
      {
        get { return _duration; }
        private set { _duration = value; }
      }

      public string version
      {
        get { return _version; }
        private set { _version = value; }
      }

      public string resolution
      {
        get { return _resolution; }
        private set { _resolution = value; }      
      }

      public string resolutionX
      {
        get { return _resolution_x; }
        private set { _resolution_x = value; }
      }

      public string resolutionY
      {
        get { return _resolution_y; }
        private set { _resolution_y = value; }
      }

      public string monitorSize
      {
        get { return _monitor_size; }
        private set { _monitor_size = value; }
      }

      public string samplingRate
      {
        get { return _sampling_rate; }
        private set { _sampling_rate = value; }
      }

      public string sampleCount
      {
        get { return _sample_count; }
        private set { _sample_count = value; }
      }

      /// <summary>
      /// Resolution and monitor fields are filled only when eye-tracking data exists; with only LSL
      /// data just the sampling rate and sample count are set, and with neither these all stay
      /// null.
      /// </summary>
      public Formatted(Recording r)
      {
        Name = r.Name;
        // Date follows the current culture, while invariantDate below gives the same instant in a
        // culture-independent form.
        Date = r.recordDate.ToString();
        invariantDate = r.recordDate.ToString(System.Globalization.CultureInfo.InvariantCulture);
        duration = r.duration.ToString();
        version = r.version.ToString();
        if (r.eyeTrackingData != null)
        {
          StimulusPlane plane = r.eyeTrackingData.stimulusPlane;
          resolutionX = plane.resolutionX.ToString();
          resolutionY = plane.resolutionY.ToString();
          // For example, resolutions 1920 and 1080 give "1920x1080".
          resolution = resolutionX + "x" + resolutionY;
          // "F1" keeps one decimal, so 24 becomes "24.0".
          monitorSize = plane.monitorSizeInch.ToString("F1");
          samplingRate = r.eyeTrackingData.frameRate.ToString();
          sampleCount = r.eyeTrackingData.samples.Count.ToString();
        }
        else if (r.lslData != null)
        {
          samplingRate = r.lslData.samplingRate.ToString();
          sampleCount = r.lslData.samples.Count.ToString();
        }
      }
    }

    public Formatted formatted
    {
      // A new Formatted is built on each read, so the strings reflect the recording's state at
      // that moment.
      get { return new Formatted(this); }
    }

    public Recording(string name, string directory, System.DateTime recordingDate,
      System.TimeSpan duration, int version, List<EventSample> events,
      DataEL eyeTracking, ETPreprocessedData preprocessedData, long id = 0, DataLSL lslData = null)
    {
      this.Name = name;
      this.directory = directory;
      this.recordDate = recordingDate;
      this.duration = duration;
      this.version = version;

      // The list is kept by reference, so later changes by the caller show up in events.
      _event_samples = events;
      this.eyeTrackingData = eyeTracking;

      this.preprocessedData = preprocessedData;

      // The Id comes from a random draw with bounds 1 and int.MaxValue, so it differs each time a
      // Recording is constructed.
      this.Id = ThreadSafeRandom.instance.Next(1, int.MaxValue);

      this.isSerialized = false;

      this.lslData = lslData;
    }

    public void setSerialized()
    {
      isSerialized = true;
    }

    /// <summary>
    /// Returns false and changes nothing when there is no eye-tracking data; a null parameter means
    /// default EventParameters are used.
    /// </summary>
    public bool preprocess(ETEventDetection.EventParameters parameter = null)
    {
      if (this.eyeTrackingData == null)
        return false;

      preprocessedData = ETEventDetection.detect(this, (parameter == null) ? new ETEventDetection.EventParameters() : parameter);

      isSerialized = false;

      return true;
    }

    /// <summary>
    /// Finds the first node marker with the node's id and version and returns its timestamp as
    /// start. The end is the timestamp of the next node marker with a different id, or
    /// preprocessedData.endUS if there is none. Example: node A markers at 100 and 150, then node B
    /// at 400, give (100, 400).
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public System.Tuple<TimePointUS, TimePointUS> getTimeInterval(NodeStimulus node)
    {
      TimePointUS start = TimePointUS.ZERO;
      TimePointUS end = TimePointUS.ZERO;

      for (int i = 0; i < events.Count; i++)
      {
        EventSample sample = events[i];
        if (sample is EventSampleNode)
        {
          EventSampleNode s = sample as EventSampleNode;
          if (s.nodeID == node.id && s.nodeVersion == node.version)
          {
            start = events[i].timestamp;
            i++;

            for (; i < events.Count; i++)
            {
              s = events[i] as EventSampleNode;
              // Non-node events and markers with the same id, even with another version, do not
              // end the interval.
              if ((s != null) && (s.nodeID != node.id))
              {
                end = events[i].timestamp;
                break;
              }
            }

            // i only reaches Count when no ending marker was found, and this branch needs
            // preprocessedData to be set.
            if (i >= events.Count)
            {
              end = preprocessedData.endUS;
            }

            Assert.assert(DurationUS.ZERO < (end - start), "Node: {0} Start: {1} End: {2}",
                node.id, start, end);
            break;
          }
        }
      }

      // Returns null when no marker matched, and also when the matching marker's timestamp is
      // exactly zero.
      if (start == TimePointUS.ZERO)
      {
        return null;
      }

      return new System.Tuple<TimePointUS, TimePointUS>(start, end);
    }
  }
}
