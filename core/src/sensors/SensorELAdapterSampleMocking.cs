/*
 * Ignores each gaze sample the base sensor delivers and, while an active screen is known, forwards
 * a synthetic one instead. Start must succeed first, because it captures the screen and seeds the
 * shared timing fields. stopImpl clears the screen again. Each synthetic sample is in one of two
 * phases: either it tracks a point circling the screen center, or it stays near the last tracked
 * point with tiny normal-distributed noise. Random phase lengths decide when it switches between
 * them.
 */
using eyelogic;
using static eyelogic.ELCsApi;
using System;

namespace core.sensors
{
    public class SensorELAdapterSampleMocking : SensorEL
    {
        /// <summary>
        /// Cycle length of the circling point in microseconds, so one full revolution takes 10 s.
        /// </summary>
        private static readonly core.vecmath.DurationUS jitterOfFixation = new core.vecmath.DurationUS(10_000_000);
        /// <summary>
        /// Start sets directionTowardsCenter when a uniform draw exceeds this value, which happens
        /// with probability about 2/3.
        /// </summary>
        private static readonly double saccadeDirectionRatio = 1.0/3.0;

        private ScreenConfig adaptedScreen;

        private System.Random rnd;

        private core.vecmath.TimePointUS gazeSampleTime;
        private core.vecmath.DurationUS nextGazeJitterDuration;
        private core.vecmath.TimePointUS gazeJitterTime;
        private core.vecmath.DurationUS nextSaccadeDuration;
        private bool inSaccade;
        private int gazeSampleCount;
        private bool directionTowardsCenter;
        /// <summary>
        /// Null until the first sample after Start; this null is what makes onGazeSample initialize
        /// both phase clocks.
        /// </summary>
        private Point2d gazeJitterTarget;

        public SensorELAdapterSampleMocking()
        {
            this.adaptedScreen = null;

            this.rnd = util.ThreadSafeRandom.instance;
        }


        // https://stackoverflow.com/a/218600
        private (double nx,double ny) getRandomPointInUnitCircle()
        {
            // do rejection sampling
            while (true) {
                // generate a uniform-random point in unit-square
                var x = 2.0 * rnd.NextDouble() - 1.0;
                var y = 2.0 * rnd.NextDouble() - 1.0;

                // if the point lies in the unit circle, return it
                var s = x * x + y * y;
                if (s > 0.0 && s < 1.0) {
                    // sample from normal distribution for distance
                    var s2 = System.Math.Sqrt(-2.0 * System.Math.Log(s) / s);
                    return (x * s2, y * s2);
                }
            }
        }

        private core.vecmath.DurationUS getRandomDuration(int minDurationInMS, int maxDurationInMS)
        {
            // rnd.Next excludes the upper bound, so (50, 111) gives 50–110 ms. Multiplying by 1000
            // converts the value to microseconds.
            return new core.vecmath.DurationUS(rnd.Next(minDurationInMS, maxDurationInMS)*1000);
        }


        private Point2d randomJitterAround(Point2d pt, double maxJitterRatio)
        {
            var screen = this.adaptedScreen;
            if (screen == null) return null;

            double width = screen.resolutionX;
            double height = screen.resolutionY;

            const double border = 20.0;

            (var rndX,var rndY) = getRandomPointInUnitCircle();
            // On a 1920-pixel-wide screen with ratio 0.0005, the horizontal offset has a standard
            // deviation of about 0.96 px. The clamp keeps the point 20 px inside each edge.
            var newX = Math.Clamp(pt.x + rndX * width * maxJitterRatio, border, width-border);
            var newY = Math.Clamp(pt.y + rndY * height * maxJitterRatio, border, height-border);

            return new Point2d(newX,newY);
        }

        private Point2d getJitteredFixationPoint(core.vecmath.TimePointUS timestamp, core.vecmath.DurationUS cycleDuration)
        {
            var screen = this.adaptedScreen;

            double width;
            double height;
            Point2d center;

            if (screen == null) return null;

            width = screen.resolutionX;
            height = screen.resolutionY;
            center = new Point2d(width * 0.5, height * 0.5);

            // For a 1920x1080 screen this gives r = 500 around the center (960, 540).
            var r = 0.5 * Math.Min(width, height) - 40;

            var t = timestamp.Value % cycleDuration.Value;
            // This is the fraction of the current cycle. For example, 2.5 s into the cycle gives
            // 0.25, an angle of π/2, which on the example screen with directionTowardsCenter set
            // lands at (960, 1040).
            var cycleRatio = (double)t / cycleDuration.Value;

            var toCenter = directionTowardsCenter ? cycleRatio : cycleDuration.Value - cycleRatio;

            var x = center.x + r*Math.Cos(toCenter * 2 * Math.PI);
            var y = center.y + r*Math.Sin(toCenter * 2 * Math.PI);

            return new Point2d(x,y);
        }


        protected override void onGazeSample(GazeSample ignoreOriginalSample)
        {
            // Wall-clock microseconds since the Unix epoch, computed as milliseconds times 1000.
            var now = new core.vecmath.TimePointUS((long)((System.DateTime.UtcNow - System.DateTime.UnixEpoch).TotalMilliseconds * 1000.0));

            // something similar to fixations (with some radius as jitter) and saccades between them

            if (gazeJitterTarget==null)
            {
                gazeSampleTime = now;
                gazeJitterTime = now;
                gazeJitterTarget = getJitteredFixationPoint(now, jitterOfFixation);
            }

            // A target that is still null means no active screen, so nothing is emitted.
            if (gazeJitterTarget==null)
                return;

            var gz = new GazeSample();
            // Pre-increment: the first index is one more than the random start value set in Start.
            gz.index = ++gazeSampleCount;
            gz.timestampMicroSec = now.Value;

            gz.eyePositionLeft = new Point3d(3.1, 12.7, 710.6);
            gz.eyePositionRight = new Point3d(78.6, 22.0, 730.4);
            gz.pupilRadiusLeft = 1.6;
            gz.pupilRadiusRight = 1.6;

            Point2d porOrig;

            if (inSaccade)
            {
                // Holding phase: noise around the last tracked point, until nextSaccadeDuration
                // has passed since gazeJitterTime.
                porOrig = randomJitterAround(gazeJitterTarget, 0.0005);

                var delta = now - gazeJitterTime;
                inSaccade = delta < nextSaccadeDuration;
                if (!inSaccade)
                {
                    gazeSampleTime = now;
                    nextGazeJitterDuration = getRandomDuration(50,111);
                }
            } 
            else
            {
                // Tracking phase: the point is recomputed from the current time on every sample.
                gazeJitterTarget = getJitteredFixationPoint(now, jitterOfFixation);
                if (gazeJitterTarget==null)
                    return;

                porOrig = new Point2d(gazeJitterTarget.x, gazeJitterTarget.y);

                var delta = now - gazeSampleTime;
                // Once nextGazeJitterDuration is exceeded, the sample switches to holding for
                // 150–332 ms.
                inSaccade = nextGazeJitterDuration < delta;
                if (inSaccade)
                {
                    gazeJitterTime = now;
                    nextSaccadeDuration = getRandomDuration(150, 333);
                }
            }

            // This is null when the screen was cleared during a holding phase.
            if (porOrig==null)
                return;

            gz.porRaw = porOrig;
            gz.porFiltered = porOrig;

            // The per-eye points are the combined point shifted 10 px left and right.
            gz.porLeft = new Point2d(porOrig.x - 10.0, porOrig.y);
            gz.porRight = new Point2d(porOrig.x + 10.0, porOrig.y);

            base.onGazeSample(gz);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override string GetName()
        {
            return nameof(SensorELAdapterSampleMocking);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override bool Start()
        {
            core.diagnostics.Logging.info(this,core.diagnostics.LogTag.Sensor,"sensor started", "_sensorInternalName=", "_sensorDescriptiveName=", 172);

            var suc = base.Start();

            // The screen is queried and the state is reset only after the base start succeeds.
            if (suc)
            {
                adaptedScreen = getActiveScreen();
                nextGazeJitterDuration = getRandomDuration(50, 111);
                nextSaccadeDuration = getRandomDuration(150, 333);
                inSaccade = false;
                gazeSampleCount = rnd.Next(5,13);
                directionTowardsCenter = saccadeDirectionRatio < rnd.NextDouble();
                gazeJitterTarget = null;
            }

            return suc;
        }

        protected override bool stopImpl()
        {
            // Without a screen, later samples yield null points and are dropped.
            adaptedScreen = null;

            return base.stopImpl();
        }
    }
}
