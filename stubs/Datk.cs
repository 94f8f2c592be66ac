// Stand-in for the outside UI automation library (Microsoft.WindowsCE.Datk). Only the members the
// project uses. Windows, keys and clicks are those of the device stand-in (libcedevice.so), never
// the host's.
using System;
using System.Collections;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.WindowsCE.Win32API;

namespace Microsoft.WindowsCE.Datk
{
    using Win32 = Microsoft.WindowsCE.Win32API.Win32;

    public class DatkException : Exception
    {
        public DatkException(string message) : base(message)
        {
        }

        public DatkException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    internal class NativeMethods
    {
        internal const int GWL_STYLE = -16;
        internal const int LVM_GETITEMCOUNT = 0x1004;
        internal const int LVM_GETITEMRECT = 0x100E;
        internal const int LVM_ENSUREVISIBLE = 0x1013;
        internal const int LVM_FINDITEMW = 0x1053;

        [DllImport("coredll.dll")]
        internal static extern int GetClassName(IntPtr hWnd, StringBuilder className, int maxCount);

        [DllImport("coredll.dll")]
        internal static extern IntPtr GetParent(IntPtr hWnd);

        [DllImport("coredll.dll")]
        internal static extern int GetWindowLong(IntPtr hWnd, int index);

        [DllImport("coredll.dll")]
        internal static extern IntPtr FindWindow(string className, string windowName);

        [DllImport("coredll.dll", CharSet = CharSet.Unicode, EntryPoint = "SendMessage")]
        internal static extern int SendMessage(IntPtr hWnd, int msg, int wParam, string lParam);

        [DllImport("coredll.dll", EntryPoint = "SendMessage")]
        internal static extern int SendMessage(IntPtr hWnd, int msg, int wParam, ref RECT lParam);

        [DllImport("coredll.dll")]
        internal static extern void keybd_event(byte vk, byte scan, uint flags, int extraInfo);

        [DllImport("coredll.dll")]
        internal static extern void mouse_event(uint flags, int x, int y, uint data, int extraInfo);
    }

    public class Control
    {
        private IntPtr hwnd;

        public Control(IntPtr hwnd)
        {
            this.hwnd = hwnd;
        }

        public IntPtr Hwnd
        {
            get { return hwnd; }
        }

        public string ClassName
        {
            get
            {
                StringBuilder sb = new StringBuilder(256);
                if (NativeMethods.GetClassName(hwnd, sb, sb.Capacity) == 0)
                    throw new DatkException("Control.ClassName: no window " + hwnd);
                return sb.ToString();
            }
        }

        public Control Parent
        {
            get
            {
                IntPtr parent = NativeMethods.GetParent(hwnd);
                return parent == IntPtr.Zero ? null : new Control(parent);
            }
        }

        public int WindowStyle
        {
            get { return NativeMethods.GetWindowLong(hwnd, NativeMethods.GWL_STYLE); }
        }

        public override string ToString()
        {
            return String.Format("{0} (hwnd 0x{1:X})", ClassName, hwnd.ToInt64());
        }
    }

    public class ScrollableControl : Control
    {
        public ScrollableControl(IntPtr hwnd) : base(hwnd)
        {
        }

        public ScrollableControl(Control control) : base(control.Hwnd)
        {
        }
    }

    public class ListControl : ScrollableControl
    {
        public ListControl(IntPtr hwnd) : base(hwnd)
        {
        }
    }

    public class ListView : ListControl
    {
        public ListView(Control control) : base(control.Hwnd)
        {
        }

        /// <summary>Index of the item whose text equals s, or -1.</summary>
        public int FindString(string s)
        {
            return NativeMethods.SendMessage(Hwnd, NativeMethods.LVM_FINDITEMW, -1, s);
        }

        public ListViewItem GetItem(int index)
        {
            if (index < 0 || index >= Win32.SendMessage(Hwnd, NativeMethods.LVM_GETITEMCOUNT, 0, 0))
                throw new ArgumentOutOfRangeException("index");
            return new ListViewItem(this, index);
        }
    }

    public class ListViewItem
    {
        private ListView owner;
        private int index;

        internal ListViewItem(ListView owner, int index)
        {
            this.owner = owner;
            this.index = index;
        }

        /// <summary>The item's rectangle in screen coordinates.</summary>
        public Rectangle Bounds
        {
            get
            {
                RECT rect = new RECT();
                if (NativeMethods.SendMessage(owner.Hwnd, NativeMethods.LVM_GETITEMRECT, index, ref rect) == 0)
                    throw new DatkException("ListViewItem.Bounds: LVM_GETITEMRECT failed for item " + index);
                return Rectangle.FromLTRB(rect.left, rect.top, rect.right, rect.bottom);
            }
        }

        public void EnsureVisible()
        {
            Win32.SendMessage(owner.Hwnd, NativeMethods.LVM_ENSUREVISIBLE, index, 0);
        }

        public void Click()
        {
            Rectangle bounds = Bounds;
            Mouse.Click(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2, Mouse.CoordinateSystem.Screen);
        }
    }

    public class WindowFinder
    {
        private string className;

        public string ClassName
        {
            get { return className; }
            set { className = value; }
        }

        /// <summary>The first visible window of the class; DatkException when there is none.</summary>
        public Control FindControl()
        {
            IntPtr hwnd = NativeMethods.FindWindow(className, null);
            if (hwnd == IntPtr.Zero)
                throw new DatkException("WindowFinder.FindControl: no visible window of class " + className);
            return new Control(hwnd);
        }

        public bool Matches(Control control)
        {
            return control != null && control.ClassName == className;
        }
    }

    public class ClassNames
    {
        public const string HtmlControl = "DISPLAYCLASS";
        public const string VirtualListView = "VirtualListView";
        public const string ListView = "SysListView32";
    }

    public class ClassNameMap
    {
        /// <summary>True when the type's static ClassMapName property names className.</summary>
        public static bool Contains(Type type, string className)
        {
            System.Reflection.PropertyInfo property = type.GetProperty("ClassMapName",
                System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.FlattenHierarchy);
            return property != null && className == (string)property.GetValue(null, null);
        }
    }

    public class KeyPad
    {
        public enum Key
        {
            Enter = 0x0D,
            Back = 0x1B
        }

        public static void Press(Key key)
        {
            Press((byte)key);
        }

        /// <summary>Presses the number key of a digit 0 to 9.</summary>
        public static void Press(int digit)
        {
            if (digit < 0 || digit > 9)
                throw new ArgumentOutOfRangeException("digit");
            Press((byte)('0' + digit));
        }

        internal static void Press(byte vk)
        {
            const uint KEYEVENTF_KEYUP = 0x2;
            NativeMethods.keybd_event(vk, 0, 0, 0);
            NativeMethods.keybd_event(vk, 0, KEYEVENTF_KEYUP, 0);
        }
    }

    public class Softkeys
    {
        /// <summary>The left soft key, VK_F1 on the device.</summary>
        public static void PressLeft()
        {
            KeyPad.Press((byte)0x70);
        }
    }

    public enum KeyNavDirection
    {
        UP,
        DOWN,
        LEFT,
        RIGHT
    }

    public class KeyboardNavHelper
    {
        private static KeyboardNavHelper navigator = new KeyboardNavHelper();

        public static KeyboardNavHelper Navigator
        {
            get { return navigator; }
        }

        public void NavigateOne(KeyNavDirection direction)
        {
            byte[] keys = { 0x26, 0x28, 0x25, 0x27 }; // VK_UP, VK_DOWN, VK_LEFT, VK_RIGHT
            KeyPad.Press(keys[(int)direction]);
        }
    }

    public class Mouse
    {
        public enum CoordinateSystem
        {
            Screen
        }

        /// <summary>A left click at the point, given in screen pixels.</summary>
        public static void Click(int x, int y, CoordinateSystem coordinates)
        {
            const uint MOUSEEVENTF_LEFTDOWN = 0x2, MOUSEEVENTF_LEFTUP = 0x4;
            NativeMethods.mouse_event(MOUSEEVENTF_LEFTDOWN | MOUSEEVENTF_LEFTUP, x, y, 0, 0);
        }
    }

    public class ContextMenu
    {
        private ArrayList menuItems = new ArrayList();

        public ArrayList MenuItems
        {
            get { return menuItems; }
        }
    }

    public class MenuItem
    {
        private string text;

        public MenuItem(string text)
        {
            this.text = text;
        }

        public string Text
        {
            get { return text; }
        }

        public bool Separator
        {
            get { return text == null; }
        }
    }
}
