/*
 * Keeps a heat map in step with a chosen time interval, letting callers queue interval changes and
 * run recomputation without overlap. requestUpdateInterval stores the latest interval and counts a
 * pending request under syncRoot. computeDatasetsAsync starts work only when no run is active and
 * a request is pending. It reads that interval, updates the heat map incrementally on the thread
 * pool and hands the color field to the UI callback. syncRoot guards the interval, the request
 * count and the isComputing flag, and the flag keeps background runs to one at a time.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace core.analysis
{
    public class HeatMapAsyncAccess
    {
        private object syncRoot;
        private bool isComputing;
        /// <summary>
        /// Requests not yet covered by a finished run; only the count taken when a run starts is
        /// subtracted when it ends.
        /// </summary>
        private int pendingRequests;
        private TimeSpan intervalStart;
        private TimeSpan intervalStop;
        private int fieldSize;
        private HeatMap heatMap;

        public HeatMapAsyncAccess(int width, int height, int radius)
        {
            syncRoot = new object();
            isComputing = false;
            pendingRequests = 0;

            intervalStart = TimeSpan.Zero;
            intervalStop = TimeSpan.Zero;

            // Length of the color field, one entry per cell; for example 100 by 50 gives 5000.
            fieldSize = width * height;
            heatMap = new HeatMap(width, height, radius);
        }

        public void requestUpdateInterval(TimeSpan timeStart, TimeSpan timeStop)
        {
            object lockObject = syncRoot;

            bool lockTaken = false;
            try
            {
                Monitor.Enter(lockObject, ref lockTaken);

                // Only the latest interval is kept, so several requests before a run collapse into
                // one computation using the last interval.
                intervalStart = timeStart;
                intervalStop = timeStop;

                ++pendingRequests;
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(lockObject);
                }
            }
        }

        public async Task computeDatasetsAsync(IEnumerable<DataSet> dataSets, double maxOpacity, Action<int[]> updateUI)
        {
            Task<int[]> computeTask = computeLockedAsync(dataSets, maxOpacity);
            await computeTask;

            // Null means nothing was computed: another run was active, no request was pending, or
            // no point changed state, so the UI is left as it is.
            if (computeTask.Result != null)
                updateUI(computeTask.Result);
        }

        private async Task<int[]> computeLockedAsync(IEnumerable<DataSet> dataSets, double opacity)
        {
            object lockObject = syncRoot;
            bool lockTaken = false;
            int requests;
            bool busy;

            try
            {
                Monitor.Enter(lockObject, ref lockTaken);

                requests = pendingRequests;
                busy = isComputing;

                // The flag is tested and set inside one lock, so two concurrent callers cannot
                // both start a run.
                isComputing = isComputing || 0 < pendingRequests;
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(lockObject);
                }
            }

            if (busy)
                return null;

            if (requests == 0)
                return null;

            int[] colorField;
            try
            {
                colorField = await computeInBackgroundAsync(dataSets, opacity);
            }
            catch
            {
                // Clearing the flag on failure lets later calls run again; pendingRequests is
                // unchanged, so the next call retries.
                lock (lockObject)
                {
                    isComputing = false;
                }
                throw;
            }

            bool relockTaken = false;
            try
            {
                Monitor.Enter(lockObject, ref relockTaken);

                // Subtracting the snapshot rather than zeroing keeps requests that arrived during
                // the run. With 3 taken and 2 more arriving, 2 remain and the next call computes
                // again.
                pendingRequests -= requests;
                isComputing = false;
            }
            finally
            {
                if (relockTaken)
                {
                    Monitor.Exit(lockObject);
                }
            }

            return colorField;
        }

        private async Task<int[]> computeInBackgroundAsync(IEnumerable<DataSet> dataSets, double opacity)
        {
            TimeSpan start;
            TimeSpan stop;

            object lockObject = syncRoot;
            bool lockTaken = false;
            try
            {
                Monitor.Enter(lockObject, ref lockTaken);

                // Copying both ends under the lock gives the background work a matching start and
                // stop even if a request arrives meanwhile.
                start = intervalStart;
                stop = intervalStop;
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(lockObject);
                }
            }

            int[] colorField = await Task.Run(() => computeColorField(dataSets, start, stop, opacity));
            return colorField;
        }

        /// <summary>
        /// Updates the heat map by toggling only points whose state changes, adding or erasing
        /// their contribution instead of rebuilding it.
        /// </summary>
        private int[] computeColorField(IEnumerable<DataSet> dataSets, TimeSpan timeStart, TimeSpan timeStop, double opacity)
        {
            bool changed = false;

            using (IEnumerator<DataSet> enumerator = dataSets.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    DataSet dataSet = enumerator.Current;

                    foreach (DataPoint point in dataSet.data)
                    {
                        // Both ends are inclusive, so with 10 s to 20 s a point at 20 s is shown.
                        // Points of an inactive data set are removed whatever their time.
                        if (timeStart <= point.timePoint &&
                            point.timePoint <= timeStop &&
                            dataSet.isActive)
                        {
                            if (!point.isActive)
                            {
                                point.isActive = true;
                                heatMap.add(point.position, point.duration.Value);
                                changed = true;
                            }
                        }
                        else if (point.isActive)
                        {
                            point.isActive = false;
                            heatMap.erase(point.position, point.duration.Value);
                            changed = true;
                        }
                    }
                }
            }

            // With no change the result is null, so an unchanged interval causes no UI update.
            if(changed)
            {
                int[] colorField = new int[fieldSize];
                heatMap.fillColorField(ref colorField, opacity);
                return colorField;
            }

            return null;
        }

        public class DataPoint
        {
            public core.vecmath.Point2i position;
            public TimeSpan timePoint;
            public core.vecmath.DurationUS duration;
            /// <summary>
            /// Records whether the point's duration is currently added to the heat map, so each
            /// change adds or erases it once.
            /// </summary>
            public bool isActive;

            public DataPoint()
            {
                isActive = false;
            }
        }

        public class DataSet
        {
            public int recordID;
            public bool isActive;
            public List<DataPoint> data;

            public DataSet()
            {
                isActive = false;
                data = new List<DataPoint>();
            }
        };
    }
}
