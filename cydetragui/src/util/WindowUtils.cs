/*
 * Window helpers built on Win32 and WPF interop: they bring a window to the foreground, report
 * where a window sits in screen terms for each WindowState, and scale points.
 */
using core.util;
using core.vecmath;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;

namespace cydetra.gui.util
{
    public static class WindowUtils
    {
        public static void forceWindowToForeground(Window w)
        {
            IntPtr handle = new WindowInteropHelper(w).Handle;

            uint windowThread = 0;
            // The returned value identifies the thread owning the current foreground window. Its
            // input is attached to this thread so that BringWindowToTop is allowed.
            uint byteout = Win32API.GetWindowThreadProcessId(Win32API.GetForegroundWindow(), out windowThread);
            uint thisThread = Win32API.GetCurrentThreadId();
            Win32API.AttachThreadInput(byteout, thisThread, true);
            Win32API.BringWindowToTop(handle);
            Win32API.ShowWindow(handle, Win32API.SW_SHOW);
            // Detaching after the window is shown restores separate input queues, so the two
            // threads do not stay linked.
            Win32API.AttachThreadInput(byteout, thisThread, false);
        }


        public static Rect2d getLocationAndBoundary(this Window w)
        {
            switch (w.WindowState)
            {
                case WindowState.Minimized:
                    // A minimized window reports origin 0,0 with its last actual size.
                    return new Rect2d(0, 0, w.ActualWidth, w.ActualHeight);

                case WindowState.Maximized:
                    // A maximized window reports the working area of the monitor holding it, which
                    // excludes taskbars.
                    return (Rect2d)System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(w).Handle).WorkingArea;

                case WindowState.Normal:
                default:
                    return new Rect2d(w.Left, w.Top, w.ActualWidth, w.ActualHeight);
            }
        }

        public static Point scale(this Point p, double factor)
        {
            // Both coordinates are multiplied, so (10, 4) scaled by 1.5 gives (15, 6).
            return new Point(p.X * factor, p.Y * factor);
        }
    }
}
