// Stand-in for the outside Win32 interop library (Microsoft.WindowsCE.Win32API). Only the members
// the project uses; the native calls go to the device stand-in (libcedevice.so, see README).
using System;
using System.Runtime.InteropServices;

namespace Microsoft.WindowsCE.Win32API
{
    public class Win32
    {
        public const int WM_USER = 0x400;

        [DllImport("coredll.dll")]
        public static extern int SendMessage(IntPtr hWnd, int msg, int wParam, int lParam);

        [DllImport("coredll.dll")]
        public static extern int GetSystemMetrics(int nIndex);

        [DllImport("coredll.dll", SetLastError = true)]
        public static extern bool SystemParametersInfo(uint uiAction, uint uiParam, IntPtr pvParam, uint fWinIni);

        [DllImport("coredll.dll")]
        public static extern int WNetAddConnection3(NetResourceType resourceType, string localName, string remoteName, string userName, string password);

        public static int GetLastError()
        {
            return Marshal.GetLastWin32Error();
        }
    }

    public class Win32APIException : Exception
    {
        public Win32APIException(string message) : base(message)
        {
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public int left;
        public int top;
        public int right;
        public int bottom;

        public override string ToString()
        {
            return String.Format("({0},{1})-({2},{3})", left, top, right, bottom);
        }
    }

    public enum NetResourceType
    {
        RESOURCETYPE_DISK = 1,
        Disk = 1
    }

    public enum GSM
    {
        CXSCREEN = 0,
        CYSCREEN = 1
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct GESTUREMETRICS
    {
        public uint cbSize;
        public uint dwGestureCommand;
    }
}
