/*
 * Wraps the eyelogic SDK handle as a project sensor. Load creates the SDK object and hooks its
 * event and gaze callbacks, Connect attaches the device and publishes its settings, Start builds a
 * fresh sample buffer and activates a screen, and StartRecording/StopRecording open and close a
 * raw-data file. Gaze samples and logged event nodes flow from the callbacks into both the open
 * file and an in-memory DataEL buffer, both guarded by one lock, and GetData hands that buffer off
 * once. The lifecycle is meant to run in the order Load, Connect, Start, then recording; most
 * methods check the earlier steps and return false or null when they are missing. SDK exceptions
 * are mostly caught and turned into sensor error events or log entries, and they usually clear the
 * started flag and the published device configuration.
 */
namespace core.sensors
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.IO;

    using core.diagnostics;
    using core.system;
    using System.Windows;

    using core.project;
    using core.gui;
    using core.util;

    public class SensorEL : Sensor
    {
        /// <summary>
        /// Raised for every gaze sample the SDK delivers, before that sample is written to the file
        /// or buffered.
        /// </summary>
        public event EventHandler<eyelogic.GazeSample> GazeSampleEvent;
        public readonly static string SETTING_ID_CALIBRATION;
        /// <summary>
        /// Filled once in the static constructor with a single entry under SETTING_ID_CALIBRATION.
        /// </summary>
        public readonly static Dictionary<string, Sensor.Settings> DEFAULT_EL_SETTINGS;

        /// <summary>
        /// True between a successful Start or restart and any stop, unload, disconnect, failure or
        /// SDK connection/tracking event. Recording, calibration, validation and restart all
        /// require it.
        /// </summary>
        private bool _started = false;
        /// <summary>
        /// Screen index passed to SetActiveScreenByIndex. Start resets it to 0, and restart stores
        /// its argument here.
        /// </summary>
        private int lastCalIndex = 0;

        /// <summary>
        /// Passed unchanged to SetActiveScreenByName; it is a default-constructed geometry object.
        /// </summary>
        private eyelogic.ELCsApi.DeviceGeometry defaultDeviceGeometry = new eyelogic.ELCsApi.DeviceGeometry();
        private eyelogic.ELCsApi.DeviceGeometry deviceGeometry = new eyelogic.ELCsApi.DeviceGeometry();
        /// <summary>
        /// SDK handle. Null means not loaded, and both isLoaded and isConnected derive from it.
        /// </summary>
        private eyelogic.ELCsApi el = null;
        /// <summary>
        /// Last device configuration read by Start or by the DeviceConnected event.
        /// calibrateByMethod looks up calibration methods in it.
        /// </summary>
        private eyelogic.ELCsApi.DeviceConfig deviceConfig = null;

        private string serialNumber;
        private string productType;
        private string licenseInformation;
        private DateTime? licenseDueDate = null;

        /// <summary>
        /// Rebuilt in place by UpdateDeviceConfiguration. GetSettings returns this same list
        /// object, so callers that hold it see later rebuilds and clears.
        /// </summary>
        private List<core.project.Sensor.Settings> settings = new List<Sensor.Settings>();

        public readonly static Guid guid;
        public readonly static string productName;

        /// <summary>
        /// Gates the started/stopped status events in Start and stopImpl. It starts false and only
        /// changeActiveScreenWithForce changes it, so those events appear only after that method
        /// has gone through its fallback path once.
        /// </summary>
        private bool isScreenAvailable = false;

        /// <summary>
        /// Guards both fs and dataEL. The gaze callback, LogEvent, GetData, initializeData and the
        /// file helpers all take it, so writing and buffering never overlap a file or buffer swap.
        /// </summary>
        private readonly object fsLock = new object();
        private StreamWriter fs = null;
        /// <summary>
        /// Sample buffer created by Start through initializeData and removed by GetData. While it
        /// is null, samples and nodes go only to the file.
        /// </summary>
        private DataEL dataEL = null;

        static SensorEL()
        {
            guid = new Guid("{497bc3b5-535b-4ba2-accc-02eaa8142349}");
            productName = "EyeLogic Device";

            SETTING_ID_CALIBRATION = "calibration method";
            DEFAULT_EL_SETTINGS = new Dictionary<string, Sensor.Settings>()
            {
                { SETTING_ID_CALIBRATION, new Sensor.Settings(){name = "USB", settings = new List<string>(){ "5", "9", "2", "1" } } }
            };
        }

        /// <summary>
        /// Constant answers: the sensor is enabled by default and cannot be deactivated.
        /// </summary>
        public override bool isEnabledByDefault {
            get {
                return true;
            }
        }

        public override bool isDeactivatable {
            get {
                return false;
            }
        }

        /// <summary>
        /// Each read also writes an info log entry, so the many state checks below log on every
        /// call.
        /// </summary>
        public override bool isLoaded {
            get {
                Logging.info(this, LogTag.Sensor, "sensor loaded", "the EL SDK could run the device", "EL sensor status", 126);

                return this.el != null;
            }
        }
        public override bool isConnected
        {
            get {
                // Short-circuits so the SDK is queried only when a handle exists.
                return this.isLoaded ? this.el.isConnected() : false;
            }
        }
        public override bool isStarted
        {
            get {
                Logging.info(this, LogTag.Sensor, "sensor activated", "user pressed the 'activate'-button in the 'sensors'-panel", "EL sensor status", 139);

                return this._started;
            }
        }

        public override string GetName()
        {
            return SensorEL.productName;
        }

        public override Guid GetGuid()
        {
            return SensorEL.guid;
        }

        public override string GetProductType()
        {
            return productType;
        }

        public override string GetSerialNumber()
        {
            return this.serialNumber;
        }

        public override string GetLicenseInformation()
        {
            return licenseInformation;
        }

        public override DateTime? GetLicenseDueDate()
        {
            return licenseDueDate;
        }

        public override List<Sensor.Settings> GetSettings()
        {
            // Returns the live list, not a copy.
            return this.settings;
        }
        
        /// <summary>
        /// Hands the buffer off once. The current DataEL is returned and the field is cleared, so a
        /// second call before the next Start fails the assertion and returns null. Gaze samples
        /// arriving after the hand-off are no longer buffered.
        /// </summary>
        public override object GetData()
        {
            object locker = fsLock;
            bool lockWasTaken = false;

            DataEL dataEL;
            try
            {
                // Monitor.Enter with a ref flag works like a lock statement. The finally block
                // releases the lock only if it was actually acquired; the same pattern is used
                // throughout.
                System.Threading.Monitor.Enter(locker, ref lockWasTaken);

                Assert.assert(this.dataEL != null, "DataEL", "no data available?", "sensor does not work correctly ?", 190);
                dataEL = this.dataEL;
                this.dataEL = null;
                
            }
            finally
            {
                if (lockWasTaken) System.Threading.Monitor.Exit(locker);
            }

            return dataEL;

        }
        public override string[] GetNodeNames()
        {
            return new string[] { "calibration"};
        }
        /// <summary>
        /// Only index 0 exists, matching the single name from GetNodeNames. Any other index logs an
        /// error and returns null.
        /// </summary>
        public override Node CreateNodeByIndex(int i)
        {
            switch (i)
            {
                case 0: return new NodeETCalibration(this);
                default: Logging.error(this, LogTag.Sensor, "sensor does not work correctly", "a sensor node with this index is cannot be created", "sensor status", 214); break;
            }

            return null;
        }

        /// <summary>
        /// Both configurations are required. A missing device config is reported as NotConnected
        /// and a missing screen config as NoActiveScreen, and Start catches both like any other SDK
        /// error.
        /// </summary>
        protected void initializeData(eyelogic.ELCsApi.DeviceConfig deviceConfig, eyelogic.ELCsApi.ScreenConfig screenConfig)
        {
            if(deviceConfig == null)
            {
                throw new eyelogic.ELException(eyelogic.ELException.ErrorType.NotConnected, "Eyelogic sensor: could not initialize data");
            }

            if (screenConfig == null)
            {
                throw new eyelogic.ELException(eyelogic.ELException.ErrorType.NoActiveScreen, "Eyelogic sensor: could not initialize data");
            }

            object locker = fsLock;
            bool lockWasTaken = false;
            try
            {
                System.Threading.Monitor.Enter(locker, ref lockWasTaken);

                // The buffer is built with the first listed frame rate as a double; for example,
                // frameRates [500, 250] gives 500.0.
                this.dataEL = new DataEL((double)deviceConfig.frameRates[0], screenConfig);
            }
            finally
            {
                if (lockWasTaken) System.Threading.Monitor.Exit(locker);
            }
        }

        /// <summary>
        /// Attaches a caller-owned writer and writes the raw-data header under the lock. Any
        /// exception closes and detaches the writer through finalizeFile, is logged, and yields
        /// false.
        /// </summary>
        protected bool initializeFile(StreamWriter file)
        {
            try
            {
                object locker = fsLock;
                bool lockWasTaken = false;
                try
                {
                    System.Threading.Monitor.Enter(locker, ref lockWasTaken);

                    Assert.assert(this.fs == null, "sensor empatica", "trying to open a file while another is already opened", "logging will fail silently ", 245);
                    
                    Assert.assert(file != null, "sensor empatica", "a file is needed to save the data", "a file is needed", 246);

                    this.fs = file;
                    // The header is written first, so every later writeRawData call appends
                    // records after it.
                    core.project.RawDataSerializer.writeRawDataHeader(this.fs);
                }
                finally
                {
                    if (lockWasTaken) System.Threading.Monitor.Exit(locker);
                }

                return true;
            }
            catch (Exception e)
            {
                this.finalizeFile();

                Logging.error(this, LogTag.Sensor, "sensor.msg.failed_to_start_recording" + e.ToUserString(), "EL sensor couldn't be updated", "Sensor error", 253);
            }

            return false;
        }
        /// <summary>
        /// Closes and detaches the current writer, if any. Returns false only when an exception is
        /// thrown, and that exception is logged.
        /// </summary>
        protected bool finalizeFile()
        {
            try
            {
                object locker = fsLock;
                bool lockWasTaken = false;
                try
                {
                    System.Threading.Monitor.Enter(locker, ref lockWasTaken);
                    if (this.fs != null)
                    {
                        this.fs.Close();
                    }

                    this.fs = null;
                }
                finally
                {
                    if (lockWasTaken) System.Threading.Monitor.Exit(locker);
                }
            }
            catch (Exception e)
            {
                Logging.error(this, LogTag.Sensor, "sensor.msg.failed_to_stop_recording" + e.ToUserString(), "EL sensor couldn't be updated", "EL sensor error", 268);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true at once when a handle already exists. The client name passed to the SDK
        /// joins two product-info strings with a slash.
        /// </summary>
        public override bool Load()
        {
            Logging.info(this, LogTag.Sensor, "sensor has been updated", "pressed 'Update sensor' button", "EL sensor status", 278);
            if (this.isLoaded == true) return true;

            bool succeeded = false;
            try
            {
                this.el = new eyelogic.ELCsApi(ProductInfo.companyNameExLegal + @"/" + ProductInfo.productName);
                // If the constructor or either registration throws an ELException, the catch
                // closes whatever handle was created and leaves the sensor unloaded.
                this.el.addELEventEventHandler(new eyelogic.ELCsApi.ELEvent(this.el_ELEventEvent));
                this.el.addELGazeSampleEventHandler(new eyelogic.ELCsApi.ELGazeSample(this.onGazeSample));

                succeeded = true;
            }
            catch(eyelogic.ELException e)
            {
                if (this.el != null)
                {
                    this.el.Close();
                }

                this.el = null;

                // The error event carries the translated message, the user-facing exception text
                // and the SDK error code.
                this.emitSensorErrorEvent(Tx.t["sensor.el.msg.init_failed"], e.ToUserString(), e.Error);
            }

            return succeeded;
        }
        /// <summary>
        /// Returns true when nothing is loaded. Whether Close succeeds or throws, the handle is
        /// dropped and the started flag is cleared; only the error event and the return value
        /// differ.
        /// </summary>
        public override bool Unload()
        {
            Logging.info(this, LogTag.Sensor, "sensor has been updated", "pressed 'Update sensor' button", "EL sensor status", 312);
            if (this.isLoaded == false) return true;

            bool succeeded = false;
            try
            {
                this.el.Close();
                this.el = null;
                this._started = false;

                succeeded = true;
            }
            catch (eyelogic.ELException)
            {
                this.el = null;
                this._started = false;

                this.emitSensorErrorEvent(Tx.t["sensor.el.msg.unloading_failed"]);
            }

            return succeeded;
        }

        /// <summary>
        /// Returns true when already connected and false when not loaded. After the SDK connects,
        /// the device configuration is read and published; on failure the published configuration
        /// is reset to "N/A".
        /// </summary>
        public override bool Connect()
        {
            Logging.info(this, LogTag.Sensor, "sensor has been connected", "EL SDK detected the device", "EL sensor status", 339);
            if (this.isConnected == true) return true;
            if (this.isLoaded == false) return false;

            bool succeeded = false;
            try
            {
                this.el.Connect();
                eyelogic.ELCsApi.DeviceConfig config = this.el.GetDeviceConfig();

                this.UpdateDeviceConfiguration(config);

                succeeded = true;
            }
            catch (eyelogic.ELException e)
            {
                this.UpdateDeviceConfiguration(null);

                this.emitSensorErrorEvent(Tx.t["sensor.el.msg.connecting_failed"], e.ToUserString(), e.Error);
            }

            return succeeded;
        }

        /// <summary>
        /// Returns true when not connected, which includes the not-loaded case because isConnected
        /// is false then. On success and on failure alike, the started flag and the published
        /// configuration are cleared.
        /// </summary>
        public override bool Disconnect()
        {
            Logging.info(this, LogTag.Sensor, "sensor has been disconnected", "EL SDK could detect the device", "EL sensor status", 374);
            if (this.isConnected == false) return true;

            bool succeeded = false;
            try
            {
                this.el.Disconnect();

                this._started = false;
                this.UpdateDeviceConfiguration(null);

                succeeded = true;
            }
            catch (eyelogic.ELException e)
            {
                this._started = false;
                this.UpdateDeviceConfiguration(null);

                this.emitSensorErrorEvent(Tx.t["sensor.el.msg.disconnecting_failed"], e.ToUserString(), e.Error);
            }

            return succeeded;
        }

        /// <summary>
        /// Does not check the started flag, so calling it again rebuilds the buffer and reselects
        /// screen 0.
        /// </summary>
        public override bool Start()
        {

            Logging.info(this, LogTag.Sensor, "sensor has been activated", "user pressed the 'activate'-button in the 'sensors'-panel", "EL sensor status", 412);
            if (this.isLoaded == false) return false;
            if (this.isConnected == false) return false;

            eyelogic.ELCsApi.ScreenConfig screenConfig = null;

            bool succeeded = false;
            try
            {
                // Every Start resets the screen index, so a screen chosen earlier through restart
                // is not kept.
                this.lastCalIndex = 0;

                screenConfig = this.el.GetScreenConfig();
                this.deviceConfig = this.el.GetDeviceConfig();
                // A fresh buffer is made on every Start, replacing any buffer that GetData has not
                // yet taken.
                initializeData(this.deviceConfig, screenConfig);

                // This is the last SDK call here; _started is set only if it and the calls above
                // succeed.
                this.el.SetActiveScreenByIndex(this.lastCalIndex);

                this._started = true;

                if (this.isScreenAvailable)
                {
                    this.emitSensorStatusEvent(Tx.t["EL started recording"]);
                }

                succeeded = true;
            }
            catch (eyelogic.ELException e)
            {
                this._started = false;
                // A failed start also clears the published device configuration and settings.
                this.UpdateDeviceConfiguration(null);

                this.emitSensorErrorEvent(Tx.t["sensor.el.msg.start_failed"], e.ToUserString(), e.Error);
            }

            return succeeded;
        }
        /// <summary>
        /// Requires a loaded, connected handle. The started flag is cleared whether the SDK's Stop
        /// succeeds or throws.
        /// </summary>
        protected override bool stopImpl()
        {
            Logging.info(this, LogTag.Sensor, "sensor has been deactivated", "user pressed the 'deactivate'-button in the 'sensors'-panel", "EL sensor status", 453);
            if (this.isLoaded == false) return false;
            if (this.isConnected == false) return false;

            bool succeeded = false;
            try
            {
                this.el.Stop();
                this._started = false;

                if (this.isScreenAvailable)
                {
                    this.emitSensorStatusEvent(Tx.t["EL stopped recording"]);
                }

                succeeded = true;
            }
            catch(eyelogic.ELException e)
            {
                this._started = false;

                this.emitSensorErrorEvent(Tx.t["sensor.el.msg.stop_failed"], e.ToUserString(), e.Error);
            }

            return succeeded;
        }
        /// <summary>
        /// Only clears the started flag and writes a log entry; the SDK is not called.
        /// </summary>
        private void removeActiveScreen()
        {
            Logging.info(this, LogTag.Sensor, "removing to the active screen configuration", "", "EL sensor status", 482);
            this._started = false;
        }
        /// <summary>
        /// The started check comes before the file assertion, so an unstarted sensor returns false
        /// without inspecting the file.
        /// </summary>
        public override bool StartRecording(StreamWriter file, String absolutePath)
        {
            Logging.info(this, LogTag.Sensor, "starting recording EL data", "user pressed the 'record'-button in the 'sensors'-panel", "EL sensor status", 490);
            if (this._started == false) return false;
            Assert.assert(file != null, "sensor empatica", "for logging you need to provide a file", "sensor will not record any data to file", 491);

            if (this.isLoaded == false) return false;
            if (this.isConnected == false) return false;

            return this.initializeFile(file);
        }
        /// <summary>
        /// The file is closed first, whatever the sensor state, so a recording is closed even after
        /// a disconnect. The later checks affect only the return value; for example, stopping after
        /// the device disconnected closes the file and still returns false.
        /// </summary>
        public override bool StopRecording()
        {
            Logging.info(this, LogTag.Sensor, "stopping recording EL data", "user pressed the 'record'-button in the 'sensors'-panel", "EL sensor status", 511);

            bool finalized = this.finalizeFile();

            if (this.isLoaded == false) return false;
            if (this.isConnected == false) return false;
            if (this._started == false) return false;

            return finalized;
        }

        /// <summary>
        /// Writes the node to the file and adds it to the buffer, each only when present, in one
        /// locked section so nodes interleave in order with gaze samples. Errors are logged, and
        /// the method returns true in every case.
        /// </summary>
        public override bool LogEvent(EventSample node)
        {
            try
            {
                object locker = fsLock;
                bool lockWasTaken = false;
                try
                {
                    System.Threading.Monitor.Enter(locker, ref lockWasTaken);

                    if (this.fs != null)
                    {
                        core.project.RawDataSerializer.writeRawData(this.fs, node);
                    }

                    if (this.dataEL != null)
                    {
                        this.dataEL.nodes.Add(node);
                    }
                }
                finally
                {
                    if (lockWasTaken) System.Threading.Monitor.Exit(locker);
                }
            }
            catch (Exception e)
            {
                Logging.error(this, LogTag.Sensor, "sensor.msg.failed_to_start_recording" + e.ToUserString(), "EL sensor couldn't be updated", "EL sensor error", 540);
            }

            return true;
        }

        /// <summary>
        /// SDK status callback. Connection loss, device disconnection and tracking stop all clear
        /// the started flag. Device connection re-reads and publishes the configuration. An
        /// unrecognised value only logs an error.
        /// </summary>
        private void el_ELEventEvent(eyelogic.EventType eventType)
        {
            switch(eventType)
            {
                case eyelogic.EventType.ScreenChanged:
                    this.el.GetScreenConfig();
                    this.emitSensorStatusEvent(Tx.t["screen config has been reset"]);
                    break;

                case eyelogic.EventType.ConnectionClosed:
                    this.removeActiveScreen();
                    this.emitSensorStatusEvent(Tx.t["sensor.el.msg.connection_closed"]);
                    break;

                case eyelogic.EventType.DeviceConnected:
                    this.deviceConfig = this.el.GetDeviceConfig();
                    this.UpdateDeviceConfiguration(this.deviceConfig);
                    this.emitSensorStatusEvent(Tx.t["EL is ready for use."]);
                    break;

                case eyelogic.EventType.DeviceDisconnected:
                    this.UpdateDeviceConfiguration(null);
                    this.removeActiveScreen();
                    this.emitSensorStatusEvent(Tx.t["sensor.el.msg.device_disconnected"]);
                    break;

                case eyelogic.EventType.TrackingStopped:
                    this.removeActiveScreen();
                    this.emitSensorStatusEvent(Tx.t["sensor.el.msg.tracking_stopped"]);
                    break;

                default:
                    Logging.error(this, LogTag.Sensor, "the eyelogic SDK has to be upgraded", "EL enumeration is invalid or cannot be determined properly", "EL sensor internal error", 578);
                    break;
            }
        }
        /// <summary>
        /// GazeSampleEvent subscribers are called first and outside the try, so an exception they
        /// throw leaves this method before the sample is written or buffered.
        /// </summary>
        protected virtual void onGazeSample(eyelogic.GazeSample gazeSample)
        {
            if(this.GazeSampleEvent != null)
            {
                this.GazeSampleEvent(this, gazeSample);
            }

            try
            {
                object locker = fsLock;
                bool lockWasTaken = false;
                try
                {
                    System.Threading.Monitor.Enter(locker, ref lockWasTaken);

                    // Same locked write-and-buffer step as LogEvent. With neither a file nor a
                    // buffer present, the sample only reaches subscribers.
                    if (this.fs != null)
                    {
                        core.project.RawDataSerializer.writeRawData(this.fs, gazeSample);
                    }

                    if (this.dataEL != null)
                    {
                        this.dataEL.samples.Add(gazeSample);
                    }
                }
                finally
                {
                    if (lockWasTaken) System.Threading.Monitor.Exit(locker);
                }
            }
            catch (Exception e)
            {
                Logging.error(this, LogTag.Sensor, "sensor.msg.failed_to_start_recording" + e.ToUserString(), "EL sensor couldn't be updated", "EL sensor error", 597);
            }

        }
        /// <summary>
        /// Requires a loaded, connected and started sensor; each missing precondition emits the
        /// same error event. It stops SDK tracking, selects the given screen index and marks the
        /// sensor started again without building a new buffer.
        /// </summary>
        public bool restart(int index = 0)
        {
            this.lastCalIndex = index;

            if (this.isLoaded == false)
            {
                this.emitSensorErrorEvent(Tx.t["EL could not start the device"]);
                return false;
            }
            if (this.isConnected == false)
            {
                this.emitSensorErrorEvent(Tx.t["EL could not start the device"]);
                return false;
            }
            if (this._started == false)
            {
                this.emitSensorErrorEvent(Tx.t["EL could not start the device"]);
                return false;
            }

            try
            {
                this.el.Stop();
                // The flag is cleared between Stop and the screen change, so a failure in
                // SetActiveScreenByIndex leaves the sensor stopped. It is set again only after
                // both calls succeed.
                this._started = false;

                this.el.SetActiveScreenByIndex(this.lastCalIndex);
            }
            catch(eyelogic.ELException e)
            {
                this._started = false;
                this.emitSensorErrorEvent(Tx.t["sensor.el.msg.start_failed"], e.ToUserString(), e.Error);
                return false;
            }

            this._started = true;

            this.emitSensorStatusEvent(Tx.t["EL is configured successfully"]);
            return true;
        }
        /// <summary>
        /// A null config or a serial of 0 counts as no device: settings are cleared and product,
        /// serial and license become "N/A", with no status event. Otherwise two settings entries
        /// are built, one for calibration methods and one for frame rates, each value turned into a
        /// string.
        /// </summary>
        public void UpdateDeviceConfiguration(eyelogic.ELCsApi.DeviceConfig deviceConfig)
        {
            if (deviceConfig == null || deviceConfig.deviceSerial == 0)
            {
                this.settings.Clear();
                this.productType = "N/A";
                this.serialNumber = "N/A";
                this.licenseInformation = "N/A";

                Logging.info(this, LogTag.Sensor, "Tobii data has been changed", "a new 'status'-event came from the eyelogic SDK", "EL sensor status", 650);
                return;
            }

            this.settings.Clear();
            this.settings.Add(new Sensor.Settings()
            {
                name = "setting.calibration.title",
                settings = deviceConfig.calibrationMethods.Select(a => a.ToString()).ToList()
            });
            this.settings.Add(new Sensor.Settings()
            {
                name = "setting.framerate.title",
                settings = deviceConfig.frameRates.Select(a => a.ToString()).ToList()
            });

            // The product type is the key prefix with the first frame rate appended and no
            // separator; for example, frameRates [500, 250] gives "sensor.el.device.type500".
            this.productType = "sensor.el.device.type" + deviceConfig.frameRates[0].ToString();
            this.serialNumber = eyelogic.ELCsApi.GetDeviceInfo(deviceConfig);
            // License information is "N/A" in both branches.
            this.licenseInformation = "N/A";

            this.emitSensorStatusEvent(Tx.t["sensor.el.msg.device_configuration_updated"]);

            Logging.info(this, LogTag.Sensor, "EL device configuration has been updated", "a new device configuration came from the eyelogic SDK", "EL sensor status", 680);
        }
        /// <summary>
        /// Requires a loaded, connected and started sensor. The index is a position in the device's
        /// calibration method list and is passed straight to the SDK. SDK errors are logged rather
        /// than raised as error events, and the method returns false.
        /// </summary>
        public virtual bool calibrateByIndex(int index)
        {
            Logging.info(this, LogTag.Sensor, "sensor.msg.will_be_calibrated", "pressed 'calibration'-button in the 'sensors'-panel", "EL sensor status", 687);
            if (this.isLoaded == false) return false;
            if (this.isConnected == false) return false;
            if (this._started == false) return false;

            bool succeeded = false;
            try
            {
                this.el.StartCalibrationProcedure(index);

                succeeded = true;
            }
            catch(eyelogic.ELException e)
            {
                Logging.error(this, LogTag.Sensor, "sensor.el.msg.calibration_failed"
                    + "<br>|" + e.ToUserString()
                    + "<br>|" + e.Error.ToString()
                    + "<br>|" + "calibration index", "EL sensor status", "EL sensor error", 705);
            }

            return succeeded;
        }
        /// <summary>
        /// Turns a method value into its list position; for example, calibrationMethods [5, 9, 2]
        /// with method 9 gives index 1. A missing device configuration is thrown and caught within
        /// this method, so it only logs and returns false.
        /// </summary>
        public virtual bool calibrateByMethod(int method)
        {
            if (this.isLoaded == false) return false;
            if (this.isConnected == false) return false;
            if (this._started == false) return false;

            bool succeeded = false;
            try
            {
                if (this.deviceConfig == null)
                {
                    throw new eyelogic.ELException(eyelogic.ELException.ErrorType.NotConnected, Tx.t["sensor.el.msg.device_config_missing"]);
                }

                int index = this.deviceConfig.calibrationMethods.FindIndex(a => a == method);

                // FindIndex returns -1 when the value is absent, which this assertion reports.
                Assert.assert(index != -1, "calibration requestd", "but, the Eyelogic does not contain the provided method anymore", "calibration will not be proceeded", 736);

                succeeded = this.calibrateByIndex(index);
            }
            catch (eyelogic.ELException e)
            {
                Logging.error(this, LogTag.Sensor, "sensor.el.msg.calibration_failed"
                    + "<br>|" + e.ToUserString()
                    + "<br>|" + e.Error.ToString()
                    + "<br>|" + "calibration method", "EL sensor status", "EL sensor error", 739);
            }

            return succeeded;
        }

        /// <summary>
        /// Returns null when the sensor is not ready or the SDK throws. Otherwise it returns the
        /// per-point list from the SDK's validation result.
        /// </summary>
        public List<eyelogic.ELCsApi.ValidationPointResult> validate()
        {
            if (this.isLoaded == false) return null;
            if (this.isConnected == false) return null;
            if (this._started == false) return null;

            List<eyelogic.ELCsApi.ValidationPointResult> result = null;

            try
            {
                result = this.el.StartValidationProcedure().pointsData;
            }
            catch (eyelogic.ELException e)
            {
                Logging.error(this, LogTag.Sensor, "sensor.el.msg.calibration_failed"
                    + "<br>|" + e.ToUserString()
                    + "<br>|" + e.Error.ToString()
                    + "<br>|required from validation process", "EL sensor status", "EL sensor error", 765);
            }

            return result;
        }

        /// <summary>
        /// Returns null when not connected. SDK errors are logged and rethrown as an ELException
        /// carrying only the user-facing text, unlike most methods here, which swallow them.
        /// </summary>
        public virtual eyelogic.ELCsApi.ScreenConfig[] getAvailableScreens()
        {
            if (this.isConnected == false) return null;

            try
            {
                return this.el.GetAvailableScreens();
            }
            catch (eyelogic.ELException e)
            {
                Logging.error(this, LogTag.Sensor, string.Format("sensor.el.msg.calibration_failed", e.ToUserString(), e.Error), "EL sensor status", "EL sensor error", 782);
                throw new ELException(e.ToUserString());
            }
        }
        
        /// <summary>
        /// Same null-when-disconnected and rethrow behaviour as getAvailableScreens.
        /// </summary>
        public virtual eyelogic.ELCsApi.ScreenConfig getActiveScreen()
        {
            if (this.isConnected == false) return null;


            eyelogic.ELCsApi.ScreenConfig screenConfig;

            try
            {
                screenConfig = this.el.GetScreenConfig();
            }
            catch (eyelogic.ELException e)
            {
                Logging.error(this, LogTag.Sensor, string.Format("sensor.el.msg.calibration_failed", e.ToUserString(), e.Error), "EL sensor status", "EL sensor error", 800);
                throw new ELException(e.ToUserString());
            }

            return screenConfig;
        }
        /// <summary>
        /// Does nothing when not connected. SDK failures are logged and rethrown, and
        /// changeActiveScreenWithForce relies on that to enter its fallback.
        /// </summary>
        public virtual void setActiveScreenByName(String screenIdentifierName)
        {
            if (this.isConnected == true)
            {
                try
                {
                    this.el.SetActiveScreenByName(screenIdentifierName, this.defaultDeviceGeometry);
                }
                catch (eyelogic.ELException e)
                {
                    Logging.error(this, LogTag.Sensor, string.Format("sensor.el.msg.active_screen_update_failed_with_user_notification", e.ToUserString(), e.Error, screenIdentifierName), "EL sensor status", "EL sensor error", 816);
                    throw new ELException(e.ToUserString());
                }
            }
        }

        /// <summary>
        /// Switches the SDK's active screen to screenID, returning true at once when it is already
        /// active, and stops a started sensor first. If anything in the try throws, it falls back
        /// to a Start/Stop cycle with status events suppressed, then retries the switch once.
        /// </summary>
        public bool changeActiveScreenWithForce(String screenID)
        {
            if (isConnected == false)
            {
                return false;
            }

            // This query sits outside the try, so an SDK error here propagates to the caller
            // instead of triggering the fallback.
            eyelogic.ELCsApi.ScreenConfig activeScreen = this.getActiveScreen();
            if (activeScreen != null && activeScreen.id == screenID)
            {
                return true;
            }

            try
            {
                if (this.isStarted)
                {
                    this.Stop();
                }

                this.setActiveScreenByName(screenID);
                return true;
            }
            catch
            {
                bool ret;
                try
                {
                    // Clearing the flag keeps Start and stopImpl from emitting started/stopped
                    // status events during this internal cycle. The finally block sets it to true,
                    // and it stays true afterwards, even when this path returns false.
                    this.isScreenAvailable = false;
                    ret = false;

                    // The retry runs only if both Start and Stop succeed. An exception from the
                    // retry is caught just below and returns false.
                    if (this.Start())
                    {
                        if (this.Stop())
                        {
                            this.setActiveScreenByName(screenID);
                            return true;
                        }
                        ret = false;
                    }
                }
                catch
                {
                    ret = false;
                }
                finally
                {
                    this.isScreenAvailable = true;
                }
                return ret;
            }
        }
    }
}
