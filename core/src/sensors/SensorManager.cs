/*
 * Holds one shared instance of each supported sensor and looks them up by guid or by display name.
 * The eye tracker instance can be swapped for a simulated one at startup, and every query goes
 * through the guid-to-sensor table, so unknown guids give null, false or a fallback name instead
 * of failing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace core.sensors
{
    public static class SensorManager
    {
        // CYDETRA_EYETRACKER=mock runs on the simulated tracker, =adapter keeps the device's timing with simulated gaze.
        private readonly static SensorEL prototypeSensorEL = Environment.GetEnvironmentVariable("CYDETRA_EYETRACKER") switch
        {
            "mock" => new SensorELMock(),
            "adapter" => new SensorELAdapterSampleMocking(),
            _ => null,
        };
        /// <summary>
        /// Static fields initialise in declaration order, so prototypeSensorEL is set before this
        /// line reads it; when the variable is unset or unrecognised it is null and the real device
        /// class is used.
        /// </summary>
        private readonly static SensorEL sensorEL = prototypeSensorEL ?? new SensorEL();
        private readonly static SensorLSL sensorLSL = new SensorLSL();
        private readonly static project.SensorWebcam sensorWebcam = new project.SensorWebcam();

        /// <summary>
        /// Indexer syntax in the initializer means a repeated guid would overwrite the earlier
        /// entry instead of throwing.
        /// </summary>
        private readonly static Dictionary<Guid, project.Sensor> guidToSensor = new()
        {
            [SensorEL.guid] = sensorEL,
            [SensorLSL.guid] = sensorLSL,
            [project.SensorWebcam.guid] = sensorWebcam,
        };

        public static project.Sensor? getSensor(Guid guid) => guidToSensor.GetValueOrDefault(guid);

        /// <summary>
        /// Linear scan returning the first sensor whose name matches exactly, or null if none does.
        /// </summary>
        public static project.Sensor? getSensor(string name)
        {
            var res = guidToSensor.Values.FirstOrDefault(s => s.GetName() == name);
            return res;
        }

        public static bool isSensorEnabledByDefault(Guid guid) => getSensor(guid)?.isEnabledByDefault ?? false;

        /// <summary>
        /// Unknown guids get a localised fallback label from Module.global instead of null.
        /// </summary>
        public static string getSensorName(Guid guid) => getSensor(guid)?.GetName() ?? Module.global("{35776f10-64c1-49f8-9d85-bfacd6322c38}");

        public static bool isDeactivatable(Guid guid) => getSensor(guid)?.isDeactivatable ?? false;

        public static List<string> getSupportedSensorNames() => guidToSensor.Values.Select(s => s.GetName()).ToList();

        public static List<Guid> getSupportedSensorGuids() => guidToSensor.Keys.ToList();
    }
}
