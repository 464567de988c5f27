using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Drawing;

using core.util;
using core.settings;

using Microsoft.Win32;



namespace cydetra.gui
{
    public class DisplayListener
    {

        public class DisplayNativeEventArgs : EventArgs
        {
            public List<DisplaySettings> displays = new List<DisplaySettings>();
        }

        public event EventHandler<DisplayNativeEventArgs> displaySettingsChangeEvent;

        DisplayListener()
        {
            SystemEvents.DisplaySettingsChanged += new EventHandler((object sender, EventArgs _) => { pushDisplaySettingsChange(); });
        }

        public List<DisplaySettings> getDisplays()
        {
            return getWindowsFormsDisplayList();
        }

        void pushDisplaySettingsChange()
        {
            try
            {
                DisplayNativeEventArgs args = new DisplayNativeEventArgs();
                args.displays = getDisplays();
                displaySettingsChangeEvent?.Invoke(this, args);
            }
            catch (Exception)
            {
            }
        }

        List<DisplaySettings> getWindowsFormsDisplayList()
        {
            List<DisplaySettings> list = new List<DisplaySettings>();
            foreach (System.Windows.Forms.Screen scr in System.Windows.Forms.Screen.AllScreens)
            {
                IntPtr handle = Win32API.CreateDC(scr.DeviceName, scr.DeviceName, (string)null, new IntPtr());
                int physicalWidth = core.util.SystemUtil.getDeviceCaps(handle, core.util.SystemUtil.DeviceCap.HORZSIZE);
                int physicalHeight = core.util.SystemUtil.getDeviceCaps(handle, core.util.SystemUtil.DeviceCap.VERTSIZE);
                double diagonalInch = Math.Sqrt((physicalWidth / 25.4) * (physicalWidth / 25.4) + (physicalHeight / 25.4) * (physicalHeight / 25.4));
                // per monitor dpi
                uint x, y;
                System.Drawing.Point p = new System.Drawing.Point(scr.Bounds.Left + 1, scr.Bounds.Top + 1);
                Win32API.GetDpiForMonitor(Win32API.MonitorFromPoint(p, 2), Win32API.DpiType.EFFECTIVE, out x, out y);
                int dpi = Convert.ToInt32(x);
                int resolutionWidth = core.util.SystemUtil.getDeviceCaps(handle, core.util.SystemUtil.DeviceCap.DESKTOPHORZRES);
                int resolutionHeight = core.util.SystemUtil.getDeviceCaps(handle, core.util.SystemUtil.DeviceCap.DESKTOPVERTRES);

                string startS = @"\\.\";
                int startIndex = scr.DeviceName.IndexOf(startS);
                int lenIdentifier = startS.Length;

                DisplaySettings ds = new DisplaySettings {
                    Bounds = scr.Bounds,
                    WorkingArea = scr.WorkingArea,
                    isPrimary = scr.Primary,
                    Bpp = scr.BitsPerPixel,
                    RenderingName = (startIndex >= 0) ? scr.DeviceName.Remove(startIndex, lenIdentifier) : scr.DeviceName,
                    IdentifierName = scr.DeviceName,
                    PhysicalSize = new Size(physicalWidth, physicalHeight),
                    DiagonalInch = diagonalInch,
                    Resolution = new Size(resolutionWidth, resolutionHeight),
                    Dpi = dpi,
                    DpiScale = Convert.ToDouble(dpi) / 96.0
                };
                list.Add(ds);

            }
            return list;
        }

        static DisplayListener s_instance = new DisplayListener();
        public static DisplayListener instance
        {
            get
            {
                return s_instance;
            }
        }

    }
}
