// Stand-in for the EyeLogic eye-tracker API (namespace eyelogic), which is not served as a package.
// It answers as the real API does on a machine with no tracker attached: the API loads, but connecting
// fails and every device call throws ELException(NotConnected). No gaze samples are ever produced.
using System;
using System.Collections.Generic;

namespace eyelogic
{
    public enum EventType
    {
        ScreenChanged,
        ConnectionClosed,
        DeviceConnected,
        DeviceDisconnected,
        TrackingStopped
    }

    public class Point2d
    {
        public double x;
        public double y;

        public Point2d(double x, double y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public class Point3d
    {
        public double x;
        public double y;
        public double z;

        public Point3d(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    /// <summary>One gaze sample; invalid values are double.MinValue.</summary>
    public class GazeSample
    {
        public long timestampMicroSec;
        public int index;
        public Point2d porRaw;
        public Point2d porFiltered;
        public Point2d porLeft;
        public Point2d porRight;
        public Point3d eyePositionLeft;
        public Point3d eyePositionRight;
        public double pupilRadiusLeft;
        public double pupilRadiusRight;
    }

    public class ELException : Exception
    {
        public enum ErrorType
        {
            NotConnected,
            NoActiveScreen
        }

        public ErrorType Error { get; }

        public ELException(ErrorType error, string message) : base(message)
        {
            Error = error;
        }
    }

    public class ELCsApi
    {
        public delegate void ELEvent(EventType eventType);
        public delegate void ELGazeSample(GazeSample gazeSample);

        public class DeviceGeometry
        {
        }

        public class DeviceConfig
        {
            public ulong deviceSerial;
            public List<int> frameRates;
            public List<int> calibrationMethods;
        }

        public class ScreenConfig
        {
            public bool localMachine;
            public string id;
            public string name;
            public int resolutionX;
            public int resolutionY;
            public double physicalSizeX_mm;
            public double physicalSizeY_mm;
        }

        public class ValidationPointResult
        {
            public double validationPointPxX;
            public double validationPointPxY;
            public double meanDeviationLeftDeg;
            public double meanDeviationRightDeg;
        }

        public class ValidationResult
        {
            public List<ValidationPointResult> pointsData;
        }

        private readonly string clientName;
        private event ELEvent eventHandlers;
        private event ELGazeSample gazeSampleHandlers;

        public ELCsApi(string clientName)
        {
            this.clientName = clientName;
        }

        public void addELEventEventHandler(ELEvent handler)
        {
            eventHandlers += handler;
        }

        public void addELGazeSampleEventHandler(ELGazeSample handler)
        {
            gazeSampleHandlers += handler;
        }

        public void Close()
        {
            eventHandlers = null;
            gazeSampleHandlers = null;
        }

        public bool isConnected()
        {
            return false;
        }

        public void Connect()
        {
            throw notConnected();
        }

        public void Disconnect()
        {
        }

        public DeviceConfig GetDeviceConfig()
        {
            throw notConnected();
        }

        public ScreenConfig GetScreenConfig()
        {
            throw notConnected();
        }

        public ScreenConfig[] GetAvailableScreens()
        {
            throw notConnected();
        }

        public void SetActiveScreenByName(string screenId, DeviceGeometry geometry)
        {
            throw notConnected();
        }

        public void SetActiveScreenByIndex(int index)
        {
            throw notConnected();
        }

        public void Stop()
        {
            throw notConnected();
        }

        public void StartCalibrationProcedure(int index)
        {
            throw notConnected();
        }

        public ValidationResult StartValidationProcedure()
        {
            throw notConnected();
        }

        public static string GetDeviceInfo(DeviceConfig config)
        {
            return config.deviceSerial.ToString();
        }

        private ELException notConnected()
        {
            return new ELException(ELException.ErrorType.NotConnected, clientName + ": no eye tracker server or device available");
        }
    }
}
