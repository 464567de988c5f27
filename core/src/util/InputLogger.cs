using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;

namespace core.util
{
    /// <summary>
    /// Global keyboard and mouse hooks (WH_KEYBOARD_LL, WH_MOUSE_LL). A HookHandle installs them with
    /// activateListening(true) on a thread that runs a message loop (the UI thread) and removes them with
    /// activateListening(false) or Dispose; while installed, every key press and mouse move or click of the
    /// session raises the static events. Mouse positions are in pixels from the top-left corner of the
    /// display the pointer is on.
    /// </summary>
    public static class InputLogger
    {
        public class KeyDownArgs : EventArgs
        {
            public Key key;
            public string unicodeChar;
        }

        public class MouseMoveArgs : EventArgs
        {
            public Point pt;
        }

        public class MouseClickArgs : EventArgs
        {
            public MouseButton button;
            public int clickCount;
            public Point pt;
        }

        public static event EventHandler<KeyDownArgs> KeyDown;
        public static event EventHandler<MouseMoveArgs> MouseMove;
        public static event EventHandler<MouseClickArgs> MouseDown;
        public static event EventHandler<MouseClickArgs> MouseUp;

        public class HookHandle : IDisposable
        {
            // the delegates are kept here so that they live as long as the hooks
            private readonly HookProc keyboardProc;
            private readonly HookProc mouseProc;
            private IntPtr keyboardHook = IntPtr.Zero;
            private IntPtr mouseHook = IntPtr.Zero;

            private MouseButton lastButton;
            private uint lastDownTime;
            private POINT lastDownPoint;
            private int clickCount;

            public HookHandle()
            {
                keyboardProc = onKeyboard;
                mouseProc = onMouse;
            }

            public void activateListening(bool on)
            {
                if (on)
                {
                    IntPtr module = GetModuleHandle(null);
                    if (keyboardHook == IntPtr.Zero)
                        keyboardHook = SetWindowsHookEx(WH_KEYBOARD_LL, keyboardProc, module, 0);
                    if (mouseHook == IntPtr.Zero)
                        mouseHook = SetWindowsHookEx(WH_MOUSE_LL, mouseProc, module, 0);
                }
                else
                {
                    if (keyboardHook != IntPtr.Zero)
                        UnhookWindowsHookEx(keyboardHook);
                    if (mouseHook != IntPtr.Zero)
                        UnhookWindowsHookEx(mouseHook);
                    keyboardHook = IntPtr.Zero;
                    mouseHook = IntPtr.Zero;
                }
            }

            public void Dispose()
            {
                activateListening(false);
            }

            private IntPtr onKeyboard(int nCode, IntPtr wParam, IntPtr lParam)
            {
                if (nCode >= 0 && (wParam == (IntPtr)WM_KEYDOWN || wParam == (IntPtr)WM_SYSKEYDOWN))
                {
                    var data = Marshal.PtrToStructure<KBDLLHOOKSTRUCT>(lParam);
                    KeyDown?.Invoke(this, new KeyDownArgs
                    {
                        key = KeyInterop.KeyFromVirtualKey((int)data.vkCode),
                        unicodeChar = toUnicode(data.vkCode, data.scanCode)
                    });
                }
                return CallNextHookEx(IntPtr.Zero, nCode, wParam, lParam);
            }

            private IntPtr onMouse(int nCode, IntPtr wParam, IntPtr lParam)
            {
                if (nCode >= 0)
                {
                    var data = Marshal.PtrToStructure<MSLLHOOKSTRUCT>(lParam);
                    int message = (int)wParam;
                    switch (message)
                    {
                        case WM_MOUSEMOVE:
                            MouseMove?.Invoke(this, new MouseMoveArgs { pt = onDisplay(data.pt) });
                            break;
                        case WM_LBUTTONDOWN:
                        case WM_RBUTTONDOWN:
                        case WM_MBUTTONDOWN:
                        case WM_XBUTTONDOWN:
                            MouseButton down = button(message, data.mouseData);
                            countClick(down, data);
                            MouseDown?.Invoke(this, new MouseClickArgs { button = down, clickCount = clickCount, pt = onDisplay(data.pt) });
                            break;
                        case WM_LBUTTONUP:
                        case WM_RBUTTONUP:
                        case WM_MBUTTONUP:
                        case WM_XBUTTONUP:
                            MouseButton up = button(message, data.mouseData);
                            MouseUp?.Invoke(this, new MouseClickArgs { button = up, clickCount = up == lastButton ? clickCount : 1, pt = onDisplay(data.pt) });
                            break;
                    }
                }
                return CallNextHookEx(IntPtr.Zero, nCode, wParam, lParam);
            }

            // a press of the same button within the double-click time and area counts on from the last one
            private void countClick(MouseButton down, MSLLHOOKSTRUCT data)
            {
                bool repeated = clickCount > 0 && down == lastButton
                    && unchecked(data.time - lastDownTime) <= GetDoubleClickTime()
                    && Math.Abs(data.pt.x - lastDownPoint.x) <= GetSystemMetrics(SM_CXDOUBLECLK) / 2
                    && Math.Abs(data.pt.y - lastDownPoint.y) <= GetSystemMetrics(SM_CYDOUBLECLK) / 2;
                clickCount = repeated ? clickCount + 1 : 1;
                lastButton = down;
                lastDownTime = data.time;
                lastDownPoint = data.pt;
            }

            private static MouseButton button(int message, uint mouseData)
            {
                switch (message)
                {
                    case WM_LBUTTONDOWN:
                    case WM_LBUTTONUP:
                        return MouseButton.Left;
                    case WM_RBUTTONDOWN:
                    case WM_RBUTTONUP:
                        return MouseButton.Right;
                    case WM_MBUTTONDOWN:
                    case WM_MBUTTONUP:
                        return MouseButton.Middle;
                    default:
                        return (mouseData >> 16) == XBUTTON1 ? MouseButton.XButton1 : MouseButton.XButton2;
                }
            }

            private static Point onDisplay(POINT screenPoint)
            {
                var info = new MONITORINFO { cbSize = Marshal.SizeOf<MONITORINFO>() };
                IntPtr monitor = MonitorFromPoint(screenPoint, MONITOR_DEFAULTTONEAREST);
                if (GetMonitorInfo(monitor, ref info))
                    return new Point(screenPoint.x - info.rcMonitor.left, screenPoint.y - info.rcMonitor.top);
                return new Point(screenPoint.x, screenPoint.y);
            }

            private static string toUnicode(uint vkCode, uint scanCode)
            {
                var state = new byte[256];
                GetKeyState(0); // brings the thread's key state up to date before reading it
                GetKeyboardState(state);
                var buffer = new System.Text.StringBuilder(8);
                int length = ToUnicodeEx(vkCode, scanCode, state, buffer, buffer.Capacity, TOUNICODE_NO_STATE_CHANGE, GetKeyboardLayout(0));
                return length > 0 ? buffer.ToString(0, length) : string.Empty;
            }
        }

        private const int WH_KEYBOARD_LL = 13;
        private const int WH_MOUSE_LL = 14;
        private const int WM_KEYDOWN = 0x0100;
        private const int WM_SYSKEYDOWN = 0x0104;
        private const int WM_MOUSEMOVE = 0x0200;
        private const int WM_LBUTTONDOWN = 0x0201;
        private const int WM_LBUTTONUP = 0x0202;
        private const int WM_RBUTTONDOWN = 0x0204;
        private const int WM_RBUTTONUP = 0x0205;
        private const int WM_MBUTTONDOWN = 0x0207;
        private const int WM_MBUTTONUP = 0x0208;
        private const int WM_XBUTTONDOWN = 0x020B;
        private const int WM_XBUTTONUP = 0x020C;
        private const uint XBUTTON1 = 1;
        private const int SM_CXDOUBLECLK = 36;
        private const int SM_CYDOUBLECLK = 37;
        private const uint MONITOR_DEFAULTTONEAREST = 2;
        private const uint TOUNICODE_NO_STATE_CHANGE = 4;

        private delegate IntPtr HookProc(int nCode, IntPtr wParam, IntPtr lParam);

        [StructLayout(LayoutKind.Sequential)]
        private struct POINT
        {
            public int x;
            public int y;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct MONITORINFO
        {
            public int cbSize;
            public RECT rcMonitor;
            public RECT rcWork;
            public uint dwFlags;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct KBDLLHOOKSTRUCT
        {
            public uint vkCode;
            public uint scanCode;
            public uint flags;
            public uint time;
            public IntPtr dwExtraInfo;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct MSLLHOOKSTRUCT
        {
            public POINT pt;
            public uint mouseData;
            public uint flags;
            public uint time;
            public IntPtr dwExtraInfo;
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr SetWindowsHookEx(int idHook, HookProc lpfn, IntPtr hMod, uint dwThreadId);

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool UnhookWindowsHookEx(IntPtr hhk);

        [DllImport("user32.dll")]
        private static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr GetModuleHandle(string lpModuleName);

        [DllImport("user32.dll")]
        private static extern uint GetDoubleClickTime();

        [DllImport("user32.dll")]
        private static extern int GetSystemMetrics(int nIndex);

        [DllImport("user32.dll")]
        private static extern IntPtr MonitorFromPoint(POINT pt, uint dwFlags);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GetMonitorInfo(IntPtr hMonitor, ref MONITORINFO lpmi);

        [DllImport("user32.dll")]
        private static extern short GetKeyState(int nVirtKey);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GetKeyboardState(byte[] lpKeyState);

        [DllImport("user32.dll")]
        private static extern IntPtr GetKeyboardLayout(uint idThread);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int ToUnicodeEx(uint wVirtKey, uint wScanCode, byte[] lpKeyState, System.Text.StringBuilder pwszBuff, int cchBuff, uint wFlags, IntPtr dwhkl);
    }
}
