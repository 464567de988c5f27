/*
 * Wraps a Windows MediaCapture webcam as a Sensor, shows its live preview in a WPF-hosted XAML
 * CaptureElement, and writes MP4 clips into a folder. Every camera operation is queued onto the
 * CoreDispatcher given through setDispatcher. Public methods therefore return once the work is
 * queued, and the flags loaded, isPreview and started change later, on that thread. The expected
 * order is setDispatcher and getCaptureElement, then Load, Start for preview, StartRecording to
 * choose the folder, LogEvent for each new clip, then StopRecording, stopImpl and Unload. A
 * one-slot semaphore keeps the recording stop and start steps of LogEvent and StopRecording from
 * interleaving, and captureElementReset tears the capture down after failures.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using core.util;
using Microsoft.Toolkit.Wpf.UI.XamlHost;
using Windows.Media.Capture;
using Windows.Storage;

namespace core.project
{
    public class SensorWebcam : Sensor, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Used as a folder path: LogEvent opens it with GetFolderFromPathAsync and creates each
        /// clip inside it.
        /// </summary>
        private string videoFilePath;
        /// <summary>
        /// Becomes true only inside Load's dispatcher callback after InitializeAsync succeeds, and
        /// false in Unload's callback; both isLoaded and isConnected report it.
        /// </summary>
        private bool loaded;
        /// <summary>
        /// True while a clip started by LogEvent is being recorded; LogEvent and StopRecording read
        /// and write it while holding the semaphore.
        /// </summary>
        private bool started;
        /// <summary>
        /// Set after StartPreviewAsync completes and reported as isStarted; captureElementReset
        /// reads it to decide whether StopPreviewAsync must run before disposal.
        /// </summary>
        private bool isPreview = false;
        private string _Info;
        /// <summary>
        /// Raises PropertyChanged on every set so bound UI refreshes; Load sets it once the camera
        /// is initialised.
        /// </summary>
        public string Info { get => this._Info; private set { this._Info = value; NotifyPropertyChanged(propertyName: $"Info"); } }
        /// <summary>
        /// Initial count 1, so it acts as an async lock around stopping and starting recordings in
        /// queued dispatcher callbacks.
        /// </summary>
        private System.Threading.SemaphoreSlim semaphore;
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged ([System.Runtime.CompilerServices.CallerMemberName]
string propertyName = "") => this.PropertyChanged?.Invoke(sender: this, e: new System.ComponentModel.PropertyChangedEventArgs(propertyName: propertyName));
        /// <summary>
        /// Created lazily by getCaptureElement; Load assigns the MediaCapture as the Source of its
        /// CaptureElement child.
        /// </summary>
        WindowsXamlHost captureElement;

        private MediaCapture mediaCapture;
        /// <summary>
        /// Load, Unload, Start, stopImpl, StartRecording and LogEvent return false with an error
        /// event when this is null.
        /// </summary>
        private Windows.UI.Core.CoreDispatcher dispatcher;

        public static readonly Guid guid;
        public static readonly string name;
        /// <summary>
        /// Nothing in this class assigns it, so GetSettings returns whatever outside code stored
        /// here, or null.
        /// </summary>
        public List<Sensor.Settings> m_sensorSettings;

        public SensorWebcam()
        {
            this.semaphore = new System.Threading.SemaphoreSlim(1);
        }

        public override bool isEnabledByDefault { get { return false; } }
        public override bool isDeactivatable { get { return true; } }
        public override bool isLoaded { get { return loaded; } }
        public override bool isConnected { get { return loaded; } }
        /// <summary>
        /// Reflects preview state only, not whether a clip is recording.
        /// </summary>
        public override bool isStarted { get { return isPreview; } }
        public override string GetName() { return SensorWebcam.name; }
        public override Guid GetGuid() { return SensorWebcam.guid; }
        public override string GetProductType()
        {
            return $"webcam.product_type";
        }
        public override string GetSerialNumber()
        {
            return $"webcam.serial_number";
        }
        public override string GetLicenseInformation()
        {
            return $"webcam.license_information";
        }
        public override DateTime? GetLicenseDueDate()
        {
            return null;
        }
        public override List<Sensor.Settings> GetSettings() { return this.m_sensorSettings; }
        public void setDispatcher(Windows.UI.Core.CoreDispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
        }

        /// <summary>
        /// Lists the record formats whose aspect ratio matches the current preview, largest frame
        /// area first, then highest frame rate. Example: preview 1280x720 (ratio 1.778) keeps
        /// 1920x1080 (1.778) and drops 640x480 (1.333), because the difference 0.444 is not below
        /// 0.015. 1920x1080@30 (area 2073600) sorts before 1280x720@60 (area 921600), and
        /// 1920x1080@30 before 1920x1080@15. Returns null before Load finishes or when the first
        /// query throws.
        /// </summary>
        public List<string> getDeviceSettings()
        {
            if (this.mediaCapture == null)
            {
                return null;
            }

            IEnumerable<MediaEncodingInfo> resolutions_all = null;

            List<string> resolutions = new List<string>();
            MediaEncodingInfo preview_preferred_resolution = null;
            try
            {
                // Select is deferred, so the wrapping into MediaEncodingInfo runs during the
                // foreach below rather than inside this try.
                resolutions_all = this.mediaCapture.VideoDeviceController.GetAvailableMediaStreamProperties(mediaStreamType: Windows.Media.Capture.MediaStreamType.VideoRecord).Select(selector: a => new MediaEncodingInfo(a));
                preview_preferred_resolution = new MediaEncodingInfo(this.mediaCapture.VideoDeviceController.GetMediaStreamProperties(mediaStreamType: Windows.Media.Capture.MediaStreamType.VideoPreview));
            }
            catch (Exception e)
            {
                // If only the preview query threw, resolutions_all is already set while
                // preview_preferred_resolution stays null, so the list below comes back unfiltered
                // and in device order.
                this.captureElementReset();
            }


            if (resolutions_all != null)
            {
                if (preview_preferred_resolution != null)
                {
                    // The 0.015 tolerance lets formats with slightly different pixel counts for
                    // the same nominal ratio still match.
                    resolutions_all = resolutions_all.Where(predicate: a =>
                        Math.Abs(value: a.AspectRatio - preview_preferred_resolution.AspectRatio) < 0.015
                    )
                    .OrderByDescending(keySelector: a => a.Height * a.Width).ThenByDescending(keySelector: a => a.FrameRate);
                }
                foreach (var item in resolutions_all)
                {
                    resolutions.Add(item: item.Describe());
                }

                return resolutions;
            }
            return null;
        }
        public override string[] GetNodeNames()
        {
            return new String[] { };
        }
        public override Node CreateNodeByIndex(int i)
        {
            return null;
        }

        public override Object GetData() { return null; }

        /// <summary>
        /// Returns at once when already loaded. Otherwise it queues initialisation and returns true
        /// once the callback is queued, so isLoaded stays false until InitializeAsync completes on
        /// the dispatcher.
        /// </summary>
        public override bool Load()
        {
            if (loaded)
            {
                return true;
            }
            if (this.dispatcher == null)
            {
                this.emitSensorErrorEvent(status_error: core.util.Tx.t[key: $"driver.error_loading"]);
                return false;
            }

            bool ret;
            try
            {
                dispatcher.RunAsync(priority: Windows.UI.Core.CoreDispatcherPriority.Normal, agileCallback: async () =>
                {
                    try
                    {
                        mediaCapture = new MediaCapture();
                        // Throws inside this try if getCaptureElement has not yet created
                        // captureElement; the catch then runs the reset path and loaded stays
                        // false.
                        await mediaCapture.InitializeAsync();
                        (captureElement.Child as Windows.UI.Xaml.Controls.CaptureElement).Source = mediaCapture;
                        loaded = true;

                        this.Info = "Webcam Ready.";

                        // Failed is routed to captureElementReset. The other handlers attached
                        // here have empty bodies.
                        mediaCapture.RecordLimitationExceeded += new Windows.Media.Capture.RecordLimitationExceededEventHandler(MediaCapture_RecordLimitationExceeded);
                        mediaCapture.Failed += new Windows.Media.Capture.MediaCaptureFailedEventHandler((a, b) => this.captureElementReset());
                        mediaCapture.CaptureDeviceExclusiveControlStatusChanged += new Windows.Foundation.TypedEventHandler<Windows.Media.Capture.MediaCapture, Windows.Media.Capture.MediaCaptureDeviceExclusiveControlStatusChangedEventArgs>((a, b) => { });
                        mediaCapture.CameraStreamStateChanged += new Windows.Foundation.TypedEventHandler<Windows.Media.Capture.MediaCapture, object>(this.MediaCapture_CameraStreamStateChanged);
                    }
                    catch (Exception e)
                    {
                        this.captureElementReset();
                    }
                });

                // True here means only that the callback was queued; initialisation errors are
                // handled inside the callback.
                ret = true;
            }
            catch (Exception e)
            {
                this.captureElementReset();
                return false;
            }
            return ret;
        }
        /// <summary>
        /// Requires a loaded camera. The queued callback stops preview, disposes and drops the
        /// MediaCapture, then clears isPreview and loaded; the method itself returns true once
        /// queued.
        /// </summary>
        public override bool Unload()
        {
            if (!loaded)
            {
                this.emitSensorErrorEvent(status_error: core.util.Tx.t[key: $"driver.error_unloading"]);
                return false;
            }

            if (this.dispatcher == null)
            {
                this.emitSensorErrorEvent(status_error: core.util.Tx.t[key: $"driver.error_unloading"]);
                return false;
            }
            try
            {
                dispatcher.RunAsync(priority: Windows.UI.Core.CoreDispatcherPriority.Normal, agileCallback: async () =>
                {
                    if (this.mediaCapture != null)
                    {
                        await this.mediaCapture.StopPreviewAsync();
                        this.mediaCapture.Dispose();
                        this.mediaCapture = null;
                    }
                    isPreview = false;
                    loaded = false;
                });
            }
            catch (Exception e)
            {
                captureElementReset();
            }

            return true;
        }

        public override bool Connect()
        {
            return loaded;
        }

        public override bool Disconnect()
        {
            return true;
        }

        /// <summary>
        /// Queues StartPreviewAsync and returns true before preview actually starts; isPreview
        /// flips only if the call succeeds, and a failure resets the capture.
        /// </summary>
        public override bool Start()
        {
            if (!loaded)
            {
                this.emitSensorErrorEvent(status_error: core.util.Tx.t[key: $"driver.error_start"]);
                return false;
            }
            if (this.dispatcher == null)
            {
                this.emitSensorErrorEvent(status_error: core.util.Tx.t[key: $"driver.error_start"]);
                return false;
            }
            if (this.mediaCapture == null)
            {
                this.emitSensorErrorEvent(status_error: core.util.Tx.t[key: $"driver.error_start"]);
                return false;
            }

            dispatcher.RunAsync(priority: Windows.UI.Core.CoreDispatcherPriority.Normal, agileCallback: async () =>
            {
                try
                {
                    await this.mediaCapture.StartPreviewAsync();
                    isPreview = true;
                }
                catch (Exception e)
                {
                    this.captureElementReset();
                }
            });
            return true;
        }

        /// <summary>
        /// Mirrors Start: queues StopPreviewAsync and clears isPreview after it completes.
        /// </summary>
        protected override bool stopImpl()
        {
            if (!loaded)
            {
                this.emitSensorErrorEvent(status_error: core.util.Tx.t[key: $"driver.error_stop"]);
                return false;
            }
            if (this.dispatcher == null)
            {
                this.emitSensorErrorEvent(status_error: core.util.Tx.t[key: $"driver.error_stop"]);
                return false;
            }
            if (this.mediaCapture == null)
            {
                this.emitSensorErrorEvent(status_error: core.util.Tx.t[key: $"driver.error_stop_preview"]);
                return false;
            }

            bool ret;
            try
            {
                dispatcher.RunAsync(priority: Windows.UI.Core.CoreDispatcherPriority.Normal, agileCallback: async () =>
                {
                    await this.mediaCapture.StopPreviewAsync();
                    isPreview = false;
                });

                ret = true;
            }
            catch (Exception e)
            {
                this.captureElementReset();
                return false;
            }
            return ret;
        }


        /// <summary>
        /// Begins no capture: it only records absolutePath as the folder for clips, and the first
        /// LogEvent starts the first clip.
        /// </summary>
        public override Boolean StartRecording(StreamWriter file, String absolutePath)
        {
            if (!loaded)
            {
                this.emitSensorErrorEvent(status_error: core.util.Tx.t[key: $"driver.error_start_record_preview"]);
                return false;
            }

            if (this.dispatcher == null)
            {
                this.emitSensorErrorEvent(status_error: core.util.Tx.t[key: $"driver.error_start_record"]);
                return false;
            }
            if (this.mediaCapture == null)
            {
                this.emitSensorErrorEvent(status_error: core.util.Tx.t[key: $"driver.error_start_record"]);
                return false;
            }

            try
            {
                // Stored for later use by LogEvent; the folder is only opened when LogEvent runs.
                this.videoFilePath = absolutePath;
            }
            catch (Exception e)
            {
                this.captureElementReset();
            }
            return true;
        }
        /// <summary>
        /// Ends the current clip, if any, under the semaphore so it cannot overlap a LogEvent that
        /// is switching clips.
        /// </summary>
        public override Boolean StopRecording()
        {
            if (!loaded)
            {
                emitSensorErrorEvent(status_error: core.util.Tx.t[key: $"driver.error_preview_message"]);
                return false;
            }

            try
            {
                dispatcher.RunAsync(priority: Windows.UI.Core.CoreDispatcherPriority.Normal, agileCallback: async () =>
                {
                    await this.semaphore.WaitAsync();
                    try
                    {
                        if (this.started)
                        {
                            await this.mediaCapture.StopRecordAsync();
                        }
                        // Cleared even when nothing was recording, so a following LogEvent does
                        // not try to stop a finished clip.
                        this.started = false;
                    }
                    finally
                    {
                        this.semaphore.Release();
                    }
                });
            }
            catch (Exception e)
            {
                this.captureElementReset();
            }
            return true;
        }
        /// <summary>
        /// Each event closes the running clip and starts a new VGA MP4 in the StartRecording
        /// folder, so a clip spans from one event to the next. The name uses the timestamp
        /// truncated to a whole number, e.g. 1234.9 becomes Snapshot-1234.mp4. Events within the
        /// same whole unit therefore get the same name.
        /// </summary>
        public override Boolean LogEvent(EventSample node)
        {
            if (!loaded)
            {
                emitSensorErrorEvent(status_error: core.util.Tx.t[key: $"driver.error_preview_message"]);
                return false;
            }

            if (this.dispatcher == null)
            {
                emitSensorErrorEvent(status_error: core.util.Tx.t[key: $"driver.error_log_event"]);
                return false;
            }
            if (this.mediaCapture == null)
            {
                emitSensorErrorEvent(status_error: core.util.Tx.t[key: $"driver.error_log_event"]);
                return false;
            }

            dispatcher.RunAsync(priority: Windows.UI.Core.CoreDispatcherPriority.Normal, agileCallback: async () =>
            {
                // Held across the whole stop-then-start sequence; the finally releases it even
                // when folder lookup, file creation or recording throws.
                await this.semaphore.WaitAsync();
                try
                {
                    if (this.started)
                    {
                        await this.mediaCapture.StopRecordAsync();
                    }
                    var profile = Windows.Media.MediaProperties.MediaEncodingProfile.CreateMp4(quality: Windows.Media.MediaProperties.VideoEncodingQuality.Vga);
                    var folder = await StorageFolder.GetFolderFromPathAsync(path: this.videoFilePath);
                    var file = await folder.CreateFileAsync(desiredName: string.Format("Snapshot-{0}.mp4", (long)node.timestamp));
                    await this.mediaCapture.StartRecordToStorageFileAsync(profile, file);
                    // Set only after StartRecordToStorageFileAsync succeeds, so StopRecording
                    // stops only a clip that really began.
                    this.started = true;
                }
                finally
                {
                    this.semaphore.Release();
                }
            }
            );
            return true;
        }
        /// <summary>
        /// Queues a teardown that stops a running preview, disposes the MediaCapture and nulls it.
        /// Later Start, stopImpl and LogEvent calls then fail their null check. loaded is not
        /// changed, so Load keeps returning true until Unload runs.
        /// </summary>
        private void captureElementReset()
        {
            try
            {
                dispatcher.RunAsync(priority: Windows.UI.Core.CoreDispatcherPriority.Normal, agileCallback: async () =>
                {
                    try
                    {
                        if (this.mediaCapture != null)
                        {
                            if (this.isPreview)
                            {
                                await this.mediaCapture.StopPreviewAsync();
                                this.isPreview = false;
                            }
                            this.mediaCapture.Dispose();
                            this.mediaCapture = null;
                        }
                    }
                    catch (Exception e)
                    {
                        // Reached when StopPreviewAsync or Dispose throws; clearing the flags
                        // keeps isStarted and the recording logic from trusting stale state.
                        this.started = false;
                        this.isPreview = false;
                    }
                });
            }
            catch (Exception e)
            {
            }
        }
        /// <summary>
        /// Does the same reset as the lambda Load attaches to MediaCapture.Failed.
        /// </summary>
        private void MediaCapture_Failed(Windows.Media.Capture.MediaCapture sender, Windows.Media.Capture.MediaCaptureFailedEventArgs errorEventArgs)
        {
            this.captureElementReset();
        }
        /// <summary>
        /// Empty handler for the record-limit event that Load subscribes, so that event has no
        /// effect.
        /// </summary>
        private void MediaCapture_RecordLimitationExceeded(Windows.Media.Capture.MediaCapture sender)
        {
        }
        private void MediaCapture_CaptureDeviceExclusiveControlStatusChanged(Windows.Media.Capture.MediaCapture sender, Windows.Media.Capture.MediaCaptureDeviceExclusiveControlStatusChangedEventArgs args)
        {
        }
        /// <summary>
        /// Empty handler for stream-state changes that Load subscribes, so that event has no
        /// effect.
        /// </summary>
        private void MediaCapture_CameraStreamStateChanged(Windows.Media.Capture.MediaCapture sender, object args)
        {
        }

        /// <summary>
        /// Creates the host and its CaptureElement on the first call and returns that same instance
        /// afterwards; it must run before Load so the preview has a target.
        /// </summary>
        public WindowsXamlHost getCaptureElement()
        {
            return this.captureElement ??= new WindowsXamlHost { Child = new Windows.UI.Xaml.Controls.CaptureElement() };
        }

        /// <summary>
        /// Fixes the identity and display name that GetGuid and GetName report, shared by every
        /// instance.
        /// </summary>
        static SensorWebcam()
        {
            guid = new Guid(g: "{c602cbc6-18da-4e1b-95d7-cf84fa4cecd1}");
            name = "Webcam";
        }
    }
}
