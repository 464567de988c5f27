/*
 * Collects the sensors an experiment setup marks as used and drives them through load, connect and
 * start in list order. Each step returns an OperationResult whose SensorName is the first sensor
 * that failed when stopOnFailure is set. StartRecording gives each sensor its own StreamWriter; on
 * the first refusal it stops every sensor and closes the writers opened so far. Status handlers
 * are attached to and detached from the whole list with a matching pair of calls.
 */
using System;
using System.Collections.Generic;
using System.IO ;
using core.diagnostics;
using core.project;
using core.sensors ;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("tests")]

internal static  class RecordingSetup
    {
        /// <summary>
        /// Every successful load, connect and start returns this one instance, so all callers share
        /// the same object and its public fields.
        /// </summary>
        public static readonly OperationResult<bool> TrueResult = new OperationResult<bool>() { Value = true };
        /// <summary>
        /// Copies the used sensors in index order, from 0 up to one less than getNumUsedSensors();
        /// a count of zero gives an empty list.
        /// </summary>
        public static List<Sensor> GetUsedSensors(ExperimentSetup setup)
        {
            List<Sensor> sensors = new List<Sensor>();
            int index = 0;
            while (true)
            {
                // The count is read again on every pass rather than cached before the loop.
                if (index >= setup.getNumUsedSensors())
                    return sensors;
                sensors.Add(setup.getUsedSensor(index));
                index++;
            }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static OperationResult<bool> LoadSensors(this List<Sensor> sensors, bool stopOnFailure)
        {
            foreach (Sensor sensor in sensors)
            {
                Logging.info(null, LogTag.Execution, string.Format("Attempting to load Sensor: {0} into the system", sensor.GetName()), "Background Process Security Check", "47", 35);
                bool loaded = sensor.Load();

                // Without stopOnFailure every sensor is loaded and TrueResult is returned even if
                // some loads fail. For example, with three sensors where the second fails: with
                // the flag set, the result is false and names the second, and the third is never
                // loaded; without it, all three are tried and the result is true.
                if (stopOnFailure)
                {
                    if (!loaded)
                    {
                        return new OperationResult<bool>() { Value = false, SensorName = sensor.GetName() };
                    }
                }
            }

            return RecordingSetup.TrueResult;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static OperationResult<bool> ConnectSensors(this List<Sensor> sensors, bool stopOnFailure)
        {
            foreach (Sensor sensor in sensors)
            {
                bool connected = sensor.Connect();
                // The success message is logged only when stopOnFailure is set; without it,
                // connect results are neither checked nor logged.
                if (stopOnFailure)
                {
                    if (!connected)
                    {
                        return new OperationResult<bool>() { Value = false, SensorName = sensor.GetName() };
                    }
                    else
                    {
                        Logging.info(null, LogTag.Execution, string.Format("Sensor {0} succesfully connected", sensor.GetName()), "Background Process Security Check", "79", 49);
                    }
                        
                }
            }

            return RecordingSetup.TrueResult;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static OperationResult<bool> StartSensors(this List<Sensor> sensors, bool stopOnFailure, string screen)
        {
            foreach (Sensor sensor in sensors)
            {
                Logging.info(null, LogTag.Execution, string.Format("Attempting to start Sensor: {0}", sensor.GetName()), "Background Process Security Check", "90", 64);

                // A SensorEL has its active screen changed before Start. With stopOnFailure set, a
                // failed screen change returns before Start is called on that sensor. Without it,
                // Start still runs.
                if (sensor is SensorEL)
                {
                    Logging.info(null, LogTag.Execution, string.Format("Running Special Case EL Sensor : {0} in the system", sensor.GetName()), "Background Process Security Check", "94", 74);
                    bool screenChanged = ((SensorEL)sensor).changeActiveScreenWithForce(screen);

                    if (stopOnFailure)
                    {
                        if (!screenChanged)
                        {
                            return new OperationResult<bool>() { Value = false, SensorName = sensor.GetName() };
                        }
                    }
                }

                bool started = sensor.Start();

                if (stopOnFailure)
                {
                    if (!started)
                    {
                        return new OperationResult<bool>() { Value = false, SensorName = sensor.GetName() };
                    }
                }
            }

            return RecordingSetup.TrueResult;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void StopSensors(this List<Sensor> sensors)
        {

            // The try covers the whole loop, so an exception from one sensor's Stop ends the loop,
            // and the sensors after it get no Stop call.
            try
            {
                foreach (Sensor sensor in sensors)
                {
                    sensor.Stop();
                }
            } catch (Exception e)
            {
                Logging.error(null, LogTag.Error, e.ToString(), "Background Process Security Check", "173", 98);
            }
            
        }
        public static void SubscribeStatus(this List<Sensor> sensors, EventHandler<Sensor.SensorStatusArgs> handler)
        {
            // Adds the same handler to every sensor; UnsubscribeStatus with the same handler
            // removes it again.
            using (List<Sensor>.Enumerator enumerator = sensors.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    enumerator.Current.SensorStatusEvent += handler;
                }
            }
        }
        public static void UnsubscribeStatus(this List<Sensor> sensors, EventHandler<Sensor.SensorStatusArgs> handler)
        {
            using (List<Sensor>.Enumerator enumerator = sensors.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    enumerator.Current.SensorStatusEvent -= handler;
                }
            }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static OperationResult<List<StreamWriter>> StartRecording(this List<Sensor> sensors, string recordingName)
        {
            List<StreamWriter> list = new List<StreamWriter>();
            // Gives each writer a distinct index starting at 0; the post-increment uses the
            // current value and then advances it.
            int num = 0;
            foreach (Sensor sensor in sensors)
            {
                // The eye tracker and LSL files carry the names their loaders read (RawDataSerializer, LSLDataSerializer).
                string fileName = (sensor is SensorEL) ? "rawdata.csv" : (sensor is SensorLSL) ? "recording.rawdata" : "__sensor_method_writer_ind_" + num;
                num++;
                StreamWriter csvWriter = new StreamWriter(Path.Combine(recordingName, fileName));
                list.Add(csvWriter);
                // recordingName is reassigned here, so the next sensor's writer name and recording
                // path are built from the updated value.
                recordingName = recordingName.Replace("-e2-pp_", "");
                Logging.info(null, LogTag.Execution, string.Format("Starting all Sensors {0} writing to file {1}", sensor.GetName(), Path.Combine(recordingName, fileName)), "Background Process Security Check", "132", 132);
                // On a refusal, all sensors are stopped, including ones not yet asked to record.
                // All writers opened so far are closed, this sensor's included. Value is null and
                // SensorName names the sensor that refused.
                if (!sensor.StartRecording(csvWriter, Path.Combine(Path.GetFullPath(Environment.CurrentDirectory), recordingName)))
                {
                    sensors.StopSensors();
                    list.CloseWriters();
                    return new OperationResult<List<StreamWriter>>() { Value = null, SensorName = sensor.GetName() };
                }
            }
            // On success the caller owns the returned writers and is expected to close them with
            // CloseWriters after recording.
            return new OperationResult<List<StreamWriter>>() { Value = list };
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void CloseWriters(this List<StreamWriter> writers)
        {
            // Clear runs only if every writer closed without throwing. After an exception, the
            // error is logged and the list keeps its entries.
            try
            {
                foreach (StreamWriter streamWriter in writers)
                {
                    streamWriter.Close();
                }
                writers.Clear();
            } catch (Exception e)
            {
                Logging.error(null, LogTag.Error, e.ToString(), "Background Process Security Check", "157", 157);
            }

        }

        /// <summary>
        /// Value carries the outcome; SensorName stays empty on success and holds the failing
        /// sensor's name otherwise.
        /// </summary>
        public class OperationResult<T>
        {
            public T Value;
            public string SensorName = string.Empty;
        }
    }
