// Stand-in only: drives the device stand-in's own setup calls (libcedevice.so) for the tests and the
// example. It places windows on the stand-in screen, fills them and reads back what they recorded.
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Microsoft.WindowsCE.StandIns
{
    public static class DeviceSetup
    {
        /// <summary>Strings of an HTML view.</summary>
        public enum Text
        {
            Focusable = 0,
            Frames = 1,
            Html = 2
        }

        /// <summary>Numbers of a window (or of the device, with a zero window).</summary>
        public enum Value
        {
            ViewportX = 1,
            ViewportY = 2,
            ItemsPerPage = 3,
            Columns = 4,
            PageDownItem = 5,
            Focus = 6,
            ItemHeight = 7,
            Pressed = 8,
            HtmlFocus = 9,
            FrameFocus = 10,
            Visible = 11,
            Foreground = 12,
            GesturesOff = 13,   // 1, or the error code the gesture query then fails with
            HardResets = 14,
            SoftResets = 15,
            CleanRebootFlag = 16
        }

        [DllImport("coredll.dll", EntryPoint = "StandIn_CreateWindow")]
        private static extern IntPtr CreateWindow(string className, IntPtr parent, int style, int left, int top, int right, int bottom, bool visible);

        [DllImport("coredll.dll", EntryPoint = "StandIn_SetText", CharSet = CharSet.Unicode)]
        private static extern bool SetText(IntPtr hwnd, int which, string text);

        [DllImport("coredll.dll", EntryPoint = "StandIn_SetValue")]
        private static extern bool SetValue(IntPtr hwnd, int which, int value);

        [DllImport("coredll.dll", EntryPoint = "StandIn_GetValue")]
        private static extern int GetValue(IntPtr hwnd, int which);

        [DllImport("coredll.dll", EntryPoint = "StandIn_AddItem")]
        private static extern bool AddItem(IntPtr hwnd, string text, string label, IntPtr child);

        [DllImport("coredll.dll", EntryPoint = "StandIn_DestroyWindows")]
        public static extern void DestroyWindows();

        /// <summary>Places a window; a visible top-level window becomes the foreground window.</summary>
        public static IntPtr CreateWindow(string className, IntPtr parent, int style, Rectangle bounds, bool visible)
        {
            return CreateWindow(className, parent, style, bounds.Left, bounds.Top, bounds.Right, bounds.Bottom, visible);
        }

        public static void Set(IntPtr hwnd, Text which, string text)
        {
            if (!SetText(hwnd, (int)which, text))
                throw new ArgumentException("no HTML view " + hwnd);
        }

        public static void Set(IntPtr hwnd, Value which, int value)
        {
            if (!SetValue(hwnd, (int)which, value))
                throw new ArgumentException("cannot set " + which + " on " + hwnd);
        }

        public static int Get(IntPtr hwnd, Value which)
        {
            return GetValue(hwnd, (int)which);
        }

        /// <summary>Adds an item to a list; child is a window tied to that item (list view) or zero.</summary>
        public static void Add(IntPtr hwnd, string text, string label, IntPtr child)
        {
            if (!AddItem(hwnd, text, label, child))
                throw new ArgumentException("no list " + hwnd);
        }
    }
}
