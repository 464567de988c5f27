using System;
using System.Runtime.InteropServices;
using System.Runtime.Intrinsics.X86;
using Microsoft.Win32;

namespace core.util
{
    /// <summary>
    /// Identity and properties of this machine: the ids the licence and the error report name it by,
    /// the Windows version from the registry, and GDI device capabilities of a display.
    /// </summary>
    public static class SystemUtil
    {
        public class SystemIDs
        {
            public string ComputerName { get; set; }
            public string CPUID { get; set; }
            public string OperatingSystem { get; set; }
        }

        public class SystemProperties
        {
            public string UserName { get; set; }
            public string MachineName { get; set; }
            public string ProductName { get; set; }
            public int CurrentMajorVersionNumber { get; set; }
            public int CurrentMinorVersionNumber { get; set; }
            public string CurrentBuildNumber { get; set; }
        }

        public enum DeviceCap
        {
            HORZSIZE = 4,
            VERTSIZE = 6,
            DESKTOPVERTRES = 117,
            DESKTOPHORZRES = 118,
        }

        private static readonly Lazy<SystemIDs> ids = new Lazy<SystemIDs>(() => new SystemIDs
        {
            ComputerName = Environment.MachineName,
            CPUID = getCPUID(),
            OperatingSystem = RuntimeInformation.OSDescription,
        });

        public static SystemIDs systemIDs => ids.Value;

        // processor id as Windows reports it (Win32_Processor.ProcessorId): EDX and EAX of CPUID leaf 1
        private static string getCPUID()
        {
            if (!X86Base.IsSupported)
                return RuntimeInformation.ProcessArchitecture.ToString();

            (int eax, int ebx, int ecx, int edx) = X86Base.CpuId(1, 0);
            return string.Format("{0:X8}{1:X8}", edx, eax);
        }

        public static SystemProperties getSystemProperties()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
            {
                return new SystemProperties
                {
                    UserName = Environment.UserName,
                    MachineName = Environment.MachineName,
                    ProductName = key?.GetValue("ProductName") as string,
                    CurrentMajorVersionNumber = Convert.ToInt32(key?.GetValue("CurrentMajorVersionNumber") ?? 0),
                    CurrentMinorVersionNumber = Convert.ToInt32(key?.GetValue("CurrentMinorVersionNumber") ?? 0),
                    CurrentBuildNumber = key?.GetValue("CurrentBuildNumber") as string,
                };
            }
        }

        [DllImport("gdi32.dll")]
        private static extern int GetDeviceCaps(IntPtr hdc, int nIndex);

        public static int getDeviceCaps(IntPtr hdc, DeviceCap cap)
        {
            return GetDeviceCaps(hdc, (int)cap);
        }
    }
}
