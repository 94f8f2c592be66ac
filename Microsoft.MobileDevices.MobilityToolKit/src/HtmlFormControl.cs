using System;
using System.Collections;

namespace Microsoft.MobileDevices.MobilityToolKit
{
    /// <summary>
    /// A form control of the focusable collection of an HtmlControl.
    /// </summary>
    public class HtmlFormControl
    {
        private IntPtr hwnd;
        private bool hasFocus;
        private int htmlFocusableIndex = -1;

        public HtmlFormControl(IntPtr hwnd, bool hasFocus)
        {
            this.hwnd = hwnd;
            this.hasFocus = hasFocus;
        }

        public IntPtr Hwnd
        {
            get { return hwnd; }
        }

        public bool HasFocus
        {
            get { return hasFocus; }
        }

        /// <summary>
        /// Position of the control among all focusable elements of the page, links and form
        /// controls together; -1 until the collection sets it.
        /// </summary>
        public int HtmlFocusableIndex
        {
            get { return htmlFocusableIndex; }
            set { htmlFocusableIndex = value; }
        }
    }

    /// <summary>
    /// The form controls of an HtmlControl, in page order.
    /// </summary>
    public class HtmlFormControls : CollectionBase
    {
        public void Add(HtmlFormControl control)
        {
            List.Add(control);
        }

        public HtmlFormControl this[int index]
        {
            get { return (HtmlFormControl)List[index]; }
        }
    }
}
