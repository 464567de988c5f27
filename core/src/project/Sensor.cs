/*
 * Defines the abstract base for sensors: subclasses supply identity, licensing, settings, node
 * creation and the load, connect, start and record steps. The base class provides a lock-free
 * status event with helpers that raise control-status or error notifications, and the error helper
 * also logs. Stop ends recording before calling the subclass's stop step.
 */
using System;
using System.Collections.Generic;

namespace core.project
{
  public abstract class Sensor
  {
    #region abstract_interface

    public abstract string GetName();
    public abstract System.Guid GetGuid();
    public abstract string GetProductType();
    public abstract string GetSerialNumber();
    public abstract string GetLicenseInformation();
    public abstract System.DateTime? GetLicenseDueDate();
    public abstract System.Collections.Generic.List<Settings> GetSettings();
    public abstract bool isEnabledByDefault { get; }
    public abstract bool isDeactivatable { get; }
    public abstract string[] GetNodeNames();
    public abstract Node CreateNodeByIndex(int i);

    public abstract bool Load();
    public abstract bool Unload();
    public abstract bool isLoaded { get; }

    public abstract bool Connect();
    public abstract bool Disconnect();
    public abstract bool isConnected { get; }

    public abstract bool Start();
    protected abstract bool stopImpl();
    public abstract bool isStarted { get; }

    public abstract bool StartRecording(System.IO.StreamWriter file, string absolutePath);
    public abstract bool StopRecording();

    public abstract bool LogEvent(EventSample nodeEvent);
    public abstract object GetData();
    #endregion

    #region event_handling

    /// <summary>
    /// Backing delegate for SensorStatusEvent, replaced as a whole on each subscribe or
    /// unsubscribe.
    /// </summary>
    private EventHandler<SensorStatusArgs> _sensor_status_event;

    public event EventHandler<SensorStatusArgs> SensorStatusEvent
    {
      add
      {
        EventHandler<SensorStatusArgs> pre;
        EventHandler<SensorStatusArgs> post = _sensor_status_event;
        do
        {
          pre = post;
          // CompareExchange stores pre + value only if the field still equals pre and returns its
          // prior value, so a mismatch means another thread changed it and the loop retries.
          post = System.Threading.Interlocked.CompareExchange(ref _sensor_status_event, pre + value, pre);
        } while (post != pre);
      }
      remove
      {
        EventHandler<SensorStatusArgs> pre;
        EventHandler<SensorStatusArgs> post = _sensor_status_event;
        do
        {
          pre = post;
          // Same compare-and-swap loop as add; removing a handler that was never added leaves the
          // delegate unchanged.
          post = System.Threading.Interlocked.CompareExchange(ref _sensor_status_event, pre - value, pre);
        } while (post != pre);
      }
    }

    protected void emitSensorStatusEvent(string message, params object[] args)
    {
      // The local copy keeps the null check and the call on the same delegate even if another
      // thread unsubscribes in between.
      EventHandler<SensorStatusArgs> handler = _sensor_status_event;
      if (handler != null)
      {
        handler(this, new SensorControlStatusArgs(message, args));
      }
    }

    protected void emitSensorErrorEvent(string status_error, params object[] args)
    {
      EventHandler<SensorStatusArgs> handler = _sensor_status_event;
      if (handler != null)
      {
        handler(this, new SensorErrorArgs(status_error, args));
      }

      // Logging runs after the handlers, and string.Format requires status_error to be a valid
      // format string for args.
      core.diagnostics.Logging.error(this, diagnostics.LogTag.Sensor, string.Format(status_error, args));
    }


    public abstract class SensorStatusArgs : EventArgs
    {
      #region message
      private string _msg;
      public string Message { get { return _msg; } private set { _msg = value; } }
      #endregion

      #region args
      private object[] _args;
      public object[] Arguments { get { return _args; } private set { _args = value; } }
      #endregion

      public SensorStatusArgs(string message, params object[] msgArgs)
      {
        Message = message;
        Arguments = msgArgs;
      }
    }

    public class SensorControlStatusArgs : SensorStatusArgs
    {
      public SensorControlStatusArgs(string message, params object[] msgArgs) : base(message, msgArgs)
      {
      }
    }

    public class SensorErrorArgs : SensorStatusArgs
    {
      public SensorErrorArgs(string message, params object[] msgArgs) : base(message, msgArgs)
      {
      }
    }

    #endregion

    #region sensor_lifetime_control

    public bool Stop()
    {
      // If StopRecording returns false, stopImpl is never called and Stop returns false.
      if (StopRecording())
      {
        return stopImpl();
      }
      return false;
    }
    #endregion

    public class Settings
    {
      public string name;
      public List<string> settings;
    }
  }
}
