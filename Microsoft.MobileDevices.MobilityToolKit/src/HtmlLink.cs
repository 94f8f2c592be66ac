using System;
using System.Collections;
using System.Drawing;

namespace Microsoft.MobileDevices.MobilityToolKit
{
    /// <summary>
    /// A link of the focusable collection of an HtmlControl.
    /// </summary>
    public class HtmlLink
    {
        private HtmlControl control;
        private string title;
        private string href;
        private Rectangle rect;
        private int htmlFocusableIndex = -1;

        public HtmlLink(HtmlControl control, string title, string href, Rectangle rect)
        {
            this.control = control;
            this.title = title;
            this.href = href;
            this.rect = rect;
        }

        public HtmlControl Control
        {
            get { return control; }
        }

        public string Title
        {
            get { return title; }
        }

        public string Href
        {
            get { return href; }
        }

        public Rectangle Rect
        {
            get { return rect; }
        }

        /// <summary>
        /// Position of the link among all focusable elements of the page, links and form controls
        /// together; -1 until the collection sets it.
        /// </summary>
        public int HtmlFocusableIndex
        {
            get { return htmlFocusableIndex; }
            set { htmlFocusableIndex = value; }
        }
    }

    /// <summary>
    /// The links of an HtmlControl, in page order.
    /// </summary>
    public class HtmlLinks : CollectionBase
    {
        public void Add(HtmlLink link)
        {
            List.Add(link);
        }

        public HtmlLink this[int index]
        {
            get { return (HtmlLink)List[index]; }
        }
    }
}
