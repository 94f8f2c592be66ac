/*
 * Carries what an HtmlControl reports about one frame of its page (the owning control, name, URL,
 * rectangle, focus state and window handle) as values fixed at construction with no setters.
 * HtmlFrames keeps such frames in the order Add receives them and hands them back by position.
 */
using System;
using System.Collections;
using System.Drawing;

namespace Microsoft.MobileDevices.MobilityToolKit
{
    /// <summary>
    /// A frame of the page shown in an HtmlControl.
    /// </summary>
    public class HtmlFrame
    {
        private HtmlControl control;
        private string name;
        private string url;
        private Rectangle rect;
        private bool hasFocus;
        private IntPtr hwnd;

        /// <summary>
        /// Stores each argument as given, with no checks, so a null name or url stays null in the
        /// getters.
        /// </summary>
        public HtmlFrame(HtmlControl control, string name, string url, Rectangle rect, bool hasFocus, IntPtr hwnd)
        {
            this.control = control;
            this.name = name;
            this.url = url;
            this.rect = rect;
            this.hasFocus = hasFocus;
            this.hwnd = hwnd;
        }

        public HtmlControl Control
        {
            get { return control; }
        }

        public string Name
        {
            get { return name; }
        }

        public string Url
        {
            get { return url; }
        }

        public Rectangle Rect
        {
            get { return rect; }
        }

        public bool HasFocus
        {
            get { return hasFocus; }
        }

        public IntPtr Hwnd
        {
            get { return hwnd; }
        }
    }

    /// <summary>
    /// The frames of an HtmlControl, in page order.
    /// </summary>
    public class HtmlFrames : CollectionBase
    {
        public void Add(HtmlFrame frame)
        {
            List.Add(frame);
        }

        public HtmlFrame this[int index]
        {
            // An index outside 0 to Count - 1 throws ArgumentOutOfRangeException from the list
            // inside CollectionBase.
            get { return (HtmlFrame)List[index]; }
        }
    }
}
