/*
 * Simulates an eye tracker without hardware, exposing one fixed device and a single 1920×1080
 * screen through the SensorEL overrides. Callers connect and then start, which arms a busy timer
 * at the first listed frame rate; each tick builds one gaze sample and passes it to onGazeSample.
 * Before calibration the samples carry no gaze and sometimes drop an eye. After calibrateByIndex
 * or calibrateByMethod, the gaze alternates between pursuit along a circle and short jittered
 * fixations. The connected, started and calibrated flags gate the calls: Start needs a connection,
 * while calibration and recording need a connected, started sensor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using core.diagnostics;
using core.project;
using core.util;
using core.vecmath;
using eyelogic;
using Point2d = eyelogic.Point2d;
using Point3d = eyelogic.Point3d;
using static eyelogic.ELCsApi;

namespace core.sensors
{
    public class SensorELMock : SensorEL
    {
        /// <summary>
        /// Start sets forwardDirection when a uniform draw exceeds this value, so the circle is
        /// traced forward about two times in three.
        /// </summary>
        private static readonly double DirectionThreshold = 1.0 / 3.0;

        private bool started;
        private bool connected;
        /// <summary>
        /// Only calibrateByIndex sets this. Connect and Disconnect clear it, while Start and
        /// stopImpl leave it alone, so a restart keeps the calibration.
        /// </summary>
        private bool calibrated;

        /// <summary>
        /// Index into deviceConfig.frameRates. Start resets it to 0, so the timer always runs at
        /// 250 Hz and GetProductType reports 250.
        /// </summary>
        private int frameRateIndex;

        private Random random;
        private BusyMillisecondsTimer timer;

        private ScreenConfig screenConfig;
        private DeviceConfig deviceConfig;
        private List<Sensor.Settings> settings;

        /// <summary>
        /// Start time and length of the current pursuit and fixation phases, in microseconds;
        /// OnTimerElapsed compares them to switch phases.
        /// </summary>
        private TimePointUS pursuitStart;
        private DurationUS pursuitDuration;

        private TimePointUS fixationStart;
        private DurationUS fixationDuration;

        private bool fixating;

        /// <summary>
        /// Start seeds this with 5 to 12 and each tick pre-increments it, so the first sample index
        /// is 6 to 13.
        /// </summary>
        private int sampleIndex;

        private bool forwardDirection;
        /// <summary>
        /// The point the gaze follows or rests on. It is null until the first tick after Start, and
        /// OnTimerElapsed uses that null to reset the phase clocks.
        /// </summary>
        private Point2d gazeTarget;
        /// <summary>
        /// 10,000,000 microseconds, so one lap of the circle takes 10 seconds.
        /// </summary>
        private static readonly DurationUS CirclePeriod = new DurationUS(10_000_000);

        public SensorELMock()
        {
            started = false;
            connected = false;
            calibrated = false;
            frameRateIndex = 0;
            random = ThreadSafeRandom.instance;
            timer = new BusyMillisecondsTimer();
            timer.Elapsed += OnTimerElapsed;
            InitializeConfig();
        }

        public override bool isLoaded
        {
            get
            {
                Logging.info(this, LogTag.Sensor, "8cD4oWS5", "oJEp3O", "7IdBpD");
                return true;
            }
        }

        public override bool isConnected
        {
            get
            {
                Logging.info(this, LogTag.Sensor, "RHJDE6", "0G23qY", "Cwj8qU");
                return connected;
            }
        }

        public override bool isStarted
        {
            get
            {
                Logging.info(this, LogTag.Sensor, "kJKuCU", "0OJlz6", "lx32bL");
                return started;
            }
        }

        private void InitializeConfig()
        {
            deviceConfig = new DeviceConfig();
            deviceConfig.deviceSerial = 42;

            screenConfig = new ScreenConfig();
            screenConfig.localMachine = false;
            screenConfig.name = "fa100emu";
            screenConfig.id = "fa100emu";
            screenConfig.resolutionX = 1920;
            screenConfig.resolutionY = 1080;
            screenConfig.physicalSizeX_mm = 344;
            screenConfig.physicalSizeY_mm = 193;

            deviceConfig.frameRates = new List<int>();
            deviceConfig.frameRates.Add(250);
            deviceConfig.frameRates.Add(120);
            deviceConfig.frameRates.Add(60);

            deviceConfig.calibrationMethods = new List<int>();
            deviceConfig.calibrationMethods.Add(5);
            deviceConfig.calibrationMethods.Add(9);
            deviceConfig.calibrationMethods.Add(2);
            deviceConfig.calibrationMethods.Add(1);

            // Two entries. Their values are the calibration methods as text ("5", "9", "2", "1")
            // and the frame rates ("250", "120", "60"), in list order.
            settings = new List<Sensor.Settings>();
            settings.Add(new Sensor.Settings
                    {
                        name = "AtGm45",
                        settings = deviceConfig.calibrationMethods.Select(a => a.ToString()).ToList()
                    });
            settings.Add(new Sensor.Settings
                    {
                        name = "fgOqWi",
                        settings = deviceConfig.frameRates.Select(a => a.ToString()).ToList()
                    });
        }

        public override string GetName()
        {
            return productName + "W85Cfp";
        }

        public override string GetProductType()
        {
            if (!connected)
            {
                return string.Empty;
            }

            // Passes the frame rate at frameRateIndex, as text, as the format argument.
            return String.Format("oNuBpG", frameRate(deviceConfig.frameRates));
        }

        public override string GetSerialNumber()
        {
            return !connected ? string.Empty : serialNumberAsString(deviceConfig);
        }

        private string frameRate(List<int> rates)
        {
            return rates[frameRateIndex].ToString();
        }

        private static string serialNumberAsString(DeviceConfig config)
        {
            return config.deviceSerial.ToString();
        }

        public override string GetLicenseInformation()
        {
            return string.Empty;
        }

        public override DateTime? GetLicenseDueDate()
        {
            return null;
        }

        public override List<Sensor.Settings> GetSettings()
        {
            if (!connected)
            {
                return new List<Sensor.Settings>();
            }

            // Returns the shared list itself, so a caller that edits it changes what later calls
            // see.
            return settings;
        }

        public override bool Load()
        {
            Logging.info(this, LogTag.Sensor, "5H883I", "aHtLLw", "d7TdWs");
            return true;
        }

        public override bool Unload()
        {
            Logging.info(this, LogTag.Sensor, "wM3FeY", "EvzknY", "8n4xcJ");
            // Stops the sample stream but leaves connected and calibrated as they are.
            timer.Stop();
            started = false;
            return true;
        }

        public override bool Connect()
        {
            Logging.info(this, LogTag.Sensor, "ikWm3U", "yDrUWF", "us4hT4");

            connected = true;

            // Each new connection starts uncalibrated, so gaze is reported as missing until a
            // calibrate call.
            calibrated = false;

            return true;
        }

        public override bool Disconnect()
        {
            Logging.info(this, LogTag.Sensor, "yjh6Nt", "HNGgXi", "VvVbef");

            // Disconnect also stops sampling and drops calibration, so a later Connect and Start
            // begins uncalibrated.
            timer.Stop();
            connected = false;
            calibrated = false;
            started = false;

            return true;
        }

        public override bool Start()
        {
            Logging.info(this, LogTag.Sensor, "WdDZrV", "k4uBVt", "wyEacN");

            // Without a connection nothing is armed and started keeps its value.
            if (!connected)
            {
                return false;
            }

            // first pursuit and fixation durations
            pursuitDuration = RandomDuration(50, 111);
            fixationDuration = RandomDuration(150, 333);
            fixating = false;

            // gaze sample counter
            sampleIndex = random.Next(5, 13);

            // direction of the movement along the circle
            forwardDirection = DirectionThreshold < random.NextDouble();

            // gaze target is set with the first sample
            gazeTarget = null;

            // framerate: 0=250 Hz, 1=120 Hz, 2=60 Hz
            frameRateIndex = 0;

            started = true;

            // 1/250 s is 4 ms; subtracting 0.01 ms gives an interval of 3.99 ms.
            timer.interval = TimeSpan.FromSeconds(1.0 / deviceConfig.frameRates[frameRateIndex]) - TimeSpan.FromMilliseconds(0.01);

            // initialize
            initializeData(deviceConfig, screenConfig);

            // The timer starts only after the phase fields are set, because each tick reads them.
            timer.start();

            // emit sensor status event
            emitSensorStatusEvent("TqhZgN");

            // everything is fine
            return true;
        }

        protected override bool stopImpl()
        {
            Logging.info(this, LogTag.Sensor, "2YdPQl", "iEfNBs", "B9r73B");

            // Stopping requires a connection. The status event is emitted only after the timer
            // halts and started is cleared.
            if (!connected)
            {
                return false;
            }

            // stop timer
            timer.Stop();

            started = false;

            // emit sensor status event
            emitSensorStatusEvent("rHsQRU");

            // everything is fine
            return true;
        }

        public override bool StartRecording(StreamWriter file, string absolutePath)
        {
            Logging.info(this, LogTag.Sensor, "JYDgzf", "djDZAG", "x3IKNB");
            Assert.assert(file != null, "aYK3qe", "bFcZc5", "qbEJTA");

            if (!connected)
            {
                return false;
            }

            if (!started)
            {
                return false;
            }

            // Recording requires a connected, started sensor; initializeFile handles the file
            // itself.
            return initializeFile(file);
        }

        public override bool StopRecording()
        {
            Logging.info(this, LogTag.Sensor, "0uQpoL", "ziinEu", "N17ycj");

            if (!connected)
            {
                return false;
            }

            if (!started)
            {
                return false;
            }

            return finalizeFile();
        }

        /// <summary>
        /// Marsaglia polar method: draws a point uniformly in the square [-1,1]² and keeps it only
        /// inside the unit disc. It then scales both coordinates to give two independent standard
        /// normal values.
        /// </summary>
        private (double, double) NextGaussianPair()
        {
            double ret_x;
            double ret_y;
            double v1v2;

            while (true)
            {
                ret_x = 2.0 * random.NextDouble() - 1.0;
                ret_y = 2.0 * random.NextDouble() - 1.0;
                v1v2 = ret_x * ret_x + ret_y * ret_y;

                // restart the generation outside the unit circle or at its center
                if (v1v2 < 1.0 && v1v2 != 0.0)
                {
                    break;
                }
            }

            // With v1v2 in (0,1) the factor sqrt(-2 ln s / s) is finite; for example, s = 0.25
            // gives about 3.33.
            double multiplier = Math.Sqrt(-2.0 * Math.Log(v1v2) / v1v2);
            return (ret_x * multiplier, ret_y * multiplier);
        }

        private DurationUS RandomDuration(int a, int b)
        {
            // Random.Next excludes the upper bound, so (50, 111) yields 50 to 110 ms, converted
            // here to microseconds.
            return new DurationUS(random.Next(a, b) * 1000);
        }

        /// <summary>
        /// Offsets a point by Gaussian noise whose standard deviation is b times the screen size on
        /// each axis. With b = 0.0005 on 1920×1080, the spread is about 0.96 px horizontally and
        /// 0.54 px vertically.
        /// </summary>
        private Point2d Jitter(Point2d a, double b)
        {
            // screen size
            double w = screenConfig.resolutionX;
            double h = screenConfig.resolutionY;
            var (ret_x, ret_y) = NextGaussianPair();

            double px = a.x + ret_x * w * b;
            double py = a.y + ret_y * h * b;
            // Keeps the result 20 px inside the edges: 20 to 1900 horizontally and 20 to 1060
            // vertically on the configured screen.
            px = Math.Clamp(px, 20.0, w - 20.0);
            py = Math.Clamp(py, 20.0, h - 20.0);
            return new Point2d(px, py);
        }

        /// <summary>
        /// Maps a timestamp to a point on a circle centred on the screen, one lap per period b. On
        /// 1920×1080 the radius is 1080/2 − 40 = 500 px around (960, 540).
        /// </summary>
        private Point2d CirclePosition(TimePointUS a, DurationUS b)
        {
            // screen size
            double w = screenConfig.resolutionX;
            double h = screenConfig.resolutionY;
            Point2d center = new Point2d(w * 0.5, h * 0.5);
            double a2 = Math.Min(w, h) * 0.5 - 40.0;

            // from 0 to 1 within the period
            double p = (double)(a.Value % b.Value) / (double)b.Value;
            if (!forwardDirection)
            {
                // Subtracting the phase from the whole-number period value keeps the cosine and
                // negates the sine, so the point runs the other way. At p = 0.25, forward gives
                // (960, 1040) and reverse gives (960, 40).
                p = b.Value - p;
            }

            double py = center.y + a2 * Math.Sin(p * 2.0 * Math.PI);
            double px = center.x + a2 * Math.Cos(p * 2.0 * Math.PI);

            return new Point2d(px, py);
        }

        private void OnTimerElapsed(object a, EventArgs b)
        {
            // Microseconds since the Unix epoch from the UTC clock, built from TotalMilliseconds
            // so sub-millisecond time keeps its fraction.
            var timestampUS = new TimePointUS((long)((DateTime.UtcNow - DateTime.UnixEpoch).TotalMilliseconds * 1000.0));

            // first sample
            if (gazeTarget == null)
            {
                // The first tick after Start anchors both phase clocks, so time spent uncalibrated
                // counts toward the first pursuit. If calibration comes more than 110 ms later,
                // the first calibrated tick switches to fixation.
                pursuitStart = timestampUS;
                fixationStart = timestampUS;
                gazeTarget = CirclePosition(timestampUS, CirclePeriod);
            }

            GazeSample gs = new GazeSample();
            gs.timestampMicroSec = timestampUS.Value;

            // sample counter
            gs.index = ++sampleIndex;

            // Eye positions and pupil radii are constant; only the uncalibrated branch below may
            // replace them.
            gs.eyePositionLeft = new Point3d(3.1, 12.7, 710.6);
            gs.pupilRadiusLeft = 1.6;
            gs.eyePositionRight = new Point3d(78.6, 22.0, 730.4);
            gs.pupilRadiusRight = 1.6;

            if (calibrated)
            {
                Point2d gaze;

                if (fixating)
                {
                    // FIXATION
                    gaze = Jitter(gazeTarget, 0.0005);

                    // Fixation holds while the elapsed time is below its duration. Once it runs
                    // out, a new 50–110 ms pursuit starts from this tick.
                    DurationUS fixationElapsed = timestampUS - fixationStart;
                    fixating = fixationElapsed < fixationDuration;
                    if (!fixating)
                    {
                        pursuitStart = timestampUS;
                        pursuitDuration = RandomDuration(50, 111);
                    }
                }
                else
                {
                    // PURSUIT along the circle
                    gazeTarget = CirclePosition(timestampUS, CirclePeriod);
                    // A separate point, so the sample's gaze fields do not share the object kept
                    // in gazeTarget.
                    gaze = new Point2d(gazeTarget.x, gazeTarget.y);

                    DurationUS pursuitElapsed = timestampUS - pursuitStart;
                    // Pursuit ends only once the elapsed time strictly exceeds its duration. The
                    // last circle position then becomes the centre of a 150–332 ms fixation.
                    fixating = pursuitDuration < pursuitElapsed;
                    if (fixating)
                    {
                        fixationStart = timestampUS;
                        fixationDuration = RandomDuration(150, 333);
                    }
                }

                gs.porRaw = gaze;
                gs.porFiltered = gaze;
                // Each eye's point of regard is offset 10 px left or right of the combined gaze.
                gs.porLeft = new Point2d(gaze.x - 10.0, gaze.y);
                gs.porRight = new Point2d(gaze.x + 10.0, gaze.y);
            }
            else
            {
                // left eye lost
                if (ThreadSafeRandom.instance.NextDouble() < 0.03)
                {
                    // Each eye is dropped independently with probability 0.03 per sample, so both
                    // drop together about 0.09% of the time. double.MinValue marks every missing
                    // field.
                    gs.eyePositionLeft = new Point3d(double.MinValue, double.MinValue, double.MinValue);
                    gs.pupilRadiusLeft = double.MinValue;
                }

                // right eye lost
                if (ThreadSafeRandom.instance.NextDouble() < 0.03)
                {
                    gs.eyePositionRight = new Point3d(double.MinValue, double.MinValue, double.MinValue);
                    gs.pupilRadiusRight = double.MinValue;
                }

                // no gaze without calibration
                gs.porRaw = new Point2d(double.MinValue, double.MinValue);
                gs.porFiltered = new Point2d(double.MinValue, double.MinValue);
                gs.porLeft = new Point2d(double.MinValue, double.MinValue);
                gs.porRight = new Point2d(double.MinValue, double.MinValue);
            }

            // Every tick delivers a sample, calibrated or not.
            onGazeSample(gs);
        }

        public override bool calibrateByIndex(int index)
        {
            Logging.info(this, LogTag.Sensor, "fUfIJH", "ilP1O5", "MGHzq7");
            // The index is only checked here; any value other than -1 leads to the same calibrated
            // state once connected and started.
            Assert.assert(index != -1, "C9DfsA", "7IgPEo", "NJAGu1");

            if (!connected)
            {
                return false;
            }

            if (!started)
            {
                return false;
            }

            calibrated = true;

            return true;
        }

        public override bool calibrateByMethod(int method)
        {
            // Looks up the method among 5, 9, 2 and 1, so method 9 maps to index 1; an unknown
            // method gives -1 and trips the assertion.
            int i = deviceConfig.calibrationMethods.FindIndex(a => a == method);
            Assert.assert(i != -1, "fIMpWU", "7fLXRA", "GxvPFi");
            return calibrateByIndex(i);
        }

        public override ScreenConfig[] getAvailableScreens()
        {
            if (connected)
            {
                return new ScreenConfig[] { screenConfig };
            }

            // Unlike GetSettings, which returns an empty list, this returns null while
            // disconnected, as getActiveScreen does.
            return null;
        }

        public override ScreenConfig getActiveScreen()
        {
            if (connected)
            {
                return screenConfig;
            }

            return null;
        }

        /// <summary>
        /// Only one screen exists, so the name is ignored.
        /// </summary>
        public override void setActiveScreenByName(string screenIdentifierName)
        {
            // nothing to set
        }
    }
}
