/*
 * Wraps a native HTML-rendering window and reads its content from another process through custom
 * window messages. Each collection getter runs the same two-step exchange. First a plain
 * SendMessage asks for the payload length in characters, then RemoteSendMessageW fills a buffer of
 * that size with XML. Links and form controls come from one shared "focusable" XML, which is
 * loaded into an XmlDocument and sorted by ProcessFocusableXMLData. Frames and page source are
 * streamed with XmlTextReader helpers. The focus setters fetch a fresh collection and send back
 * the element's position in that focusable list.
 */
using System;
using Microsoft.WindowsCE.Datk;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Xml;
using Microsoft.MobileDevices.Utils;
using Microsoft.WindowsCE.Logging;
using GlobalLogger = Microsoft.WindowsCE.Logging.GlobalLogger;

namespace Microsoft.MobileDevices.MobilityToolKit
{
    using Win32 = Microsoft.WindowsCE.Win32API.Win32;

    /// <summary>
    /// Encapsulates an HTML control for web browser-type applications.
    /// </summary>
    public class HtmlControl : ScrollableControl
    {
        /// <summary>
        /// Message ids sent to the HTML window. Only the first two have explicit values and the
        /// rest count up implicitly, so DTMP_GETVIEWPORTORG is WM_USER + 502 and
        /// DTMP_SETFRAMESCOLLECTIONFOCUS is WM_USER + 506. Inserting or reordering members shifts
        /// every later id.
        /// </summary>
        internal enum HtmlControlMessages
        {
            DTMP_DUMP = (Win32.WM_USER + 500),
            DTMP_GETFOCUSABLECOLLECTIONFOCUS = (Win32.WM_USER + 501),
            DTMP_GETVIEWPORTORG,
            DTMP_GETHTMLCOLLECTIONXML,
            DTMP_SETFOCUSABLECOLLECTIONFOCUS,
            DTMP_GETFRAMESCOLLECTIONXML,
            DTMP_SETFRAMESCOLLECTIONFOCUS
        }

        /// <summary>
        /// Native point layout for the viewport query: two 32-bit ints in x, y order, measured as 8
        /// bytes by Marshal.SizeOf in ViewportOrg, so the fields must keep this order and type.
        /// </summary>
        internal struct POINT
        {
            internal int x;
            internal int y;
        }

        /// <summary>
        /// These three SendMessage overloads share one native entry point and differ only in how
        /// lParam is marshaled: as a Unicode string pointer, a plain integer, or an out POINT.
        /// </summary>
        [DllImport("coredll.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "SendMessage")]
        internal static extern Int32 SendMessage(IntPtr hWnd, HtmlControlMessages msg, Int32 wParam, string lParam);

        [DllImport("coredll.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "SendMessage")]
        internal static extern Int32 SendMessage(IntPtr hWnd, HtmlControlMessages msg, Int32 wParam, Int32 lParam);

        [DllImport("coredll.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "SendMessage")]
        internal static extern Int32 SendMessage(IntPtr hWnd, HtmlControlMessages msg, Int32 wParam, out POINT lParam);

        /// <summary>
        /// Cross-process send whose buffer sizes are given in bytes. Callers pass the character
        /// count times two for the UTF-16 char[] buffer, so 11 characters become 22 bytes.
        /// </summary>
        [DllImport("datk_ext.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        internal static extern bool RemoteSendMessageW(IntPtr Hwnd, uint Message, Int32 WParam, [Out, MarshalAs(UnmanagedType.LPArray)] char[] LParam, uint WParamSize, uint LParamSize, ref Int32 pResult);

        /// <summary>
        /// Overload for the viewport query, passing the POINT by reference so it can be filled;
        /// callers pass a WParamSize of 0 because wParam carries no buffer.
        /// </summary>
        [DllImport("datk_ext.dll", SetLastError = true)]
        internal static extern bool RemoteSendMessageW(IntPtr Hwnd, uint Message, Int32 WParam, ref POINT LParam, uint WParamSize, uint LParamSize, ref Int32 pResult);

        /// <summary>
        /// Gets the control's class map string value.
        /// </summary>
        public static string ClassMapName
        {
            get { return ClassNames.HtmlControl; }
        }

        /// <summary>
        /// Vanilla HtmlControl constructor
        /// </summary>
        /// <param name="hwnd">IntPtr Hwnd value</param>
        public HtmlControl(System.IntPtr hwnd) : base(hwnd) { }

        /// <summary>
        /// Instantiates an instance of HtmlControl from an instance of Control (i.e. casting Control to HtmlControl)
        /// </summary>
        /// <param name="control">Instance of Control to be cast as HtmlControl</param>
        public HtmlControl(Control control) : base(control)
        {
            // Casting succeeds only when the wrapped window's class name is registered for
            // HtmlControl in ClassNameMap; otherwise the constructor throws ArgumentException
            // naming the control parameter.
            if (!ClassNameMap.Contains(this.GetType(), control.ClassName))
            {
                throw new ArgumentException("HtmlControl(Control control): Argument is not an HtmlControl.", "control");
            }
        }

        /// <summary>
        /// Splits the children of the single focusable element into links and form controls.
        /// Passing null for a list skips that kind, which is how LinkCollection and
        /// FormControlsCollection share this method.
        /// </summary>
        private void ProcessFocusableXMLData(XmlDocument xml_doc, HtmlLinks listLinks, HtmlFormControls listFormControls)
        {
            GlobalLogger.AddComment(GlobalLogger.VerboseLevel.LEVEL4, "LinkCollection: Entered ProcessFocusableXMLData");

            if (xml_doc == null)
            {
                GlobalLogger.AddComment(GlobalLogger.VerboseLevel.LEVEL3, "LinkCollection: xml_doc instance is null.  Throwing Exception...");
                throw new NullReferenceException("LinkCollection: ProcessFocusableXMLData received a null XmlDocument instance");
            }

            GlobalLogger.AddComment(GlobalLogger.VerboseLevel.LEVEL4, "LinkCollection: Searching for focusable element.");
            XmlNodeList focusable_nodes = xml_doc.GetElementsByTagName("focusable");

            // Exactly one focusable element is required: zero, or two or more, both throw
            // InvalidOperationException.
            if (focusable_nodes.Count != 1)
            {
                GlobalLogger.AddComment(GlobalLogger.VerboseLevel.LEVEL3, "HTMLControl: No focusable element found.  Throwing Exception...");
                throw new InvalidOperationException("XmlDocument needs to contain a \"focusable\" element");
            }

            GlobalLogger.AddComment(GlobalLogger.VerboseLevel.LEVEL4, "HTMLControl: Found focusable element");
            XmlElement focusable = (XmlElement)focusable_nodes[0];

            GlobalLogger.AddComment(GlobalLogger.VerboseLevel.LEVEL4, "HTMLControl: Looping through focusable element child nodes.");
            // i counts every child, including skipped kinds, so HtmlFocusableIndex is the position
            // in the whole focusable list rather than in the returned collection. For children
            // link, control, link, the links get 0 and 2 and the control gets 1.
            for (int i = 0; i < focusable.ChildNodes.Count; i++)
            {
                GlobalLogger.AddComment(GlobalLogger.VerboseLevel.LEVEL4, "HTMLControl: Grabbing instance to element.");
                // Each child is cast directly to XmlElement, so the children of focusable are
                // expected to be elements.
                XmlElement child = (XmlElement)focusable.ChildNodes[i];

                GlobalLogger.AddComment(GlobalLogger.VerboseLevel.LEVEL4, "HTMLControl: Grabbing instance to element.");
                switch (child.LocalName)
                {
                    case "link":
                        GlobalLogger.AddComment(GlobalLogger.VerboseLevel.LEVEL4, "HTMLControl: Focusable Element is a Link");
                        if (listLinks != null)
                        {
                            GlobalLogger.AddComment(GlobalLogger.VerboseLevel.LEVEL4, "HTMLControl: Constructing an HmlLink instance.");
                            HtmlLink link  = ReadXmlLink(child);

                            GlobalLogger.AddComment(GlobalLogger.VerboseLevel.LEVEL4, "HTMLControl: Setting HtmlLink.HtmlFocusableIndex to: " + i);
                            // This index, not the link's position in listLinks, is what
                            // SetFocusOnLinkAt sends back to the window.
                            link.HtmlFocusableIndex = i;

                            GlobalLogger.AddComment(GlobalLogger.VerboseLevel.LEVEL4, "HTMLControl: Adding the HtmlLink instance to the listLinks collection.");
                            listLinks.Add(link);

                            GlobalLogger.AddComment(GlobalLogger.VerboseLevel.LEVEL4, "HTMLControl: HtmlLink successfully added.");
                        }
                        break;

                    case "control":
                        GlobalLogger.AddComment(GlobalLogger.VerboseLevel.LEVEL4, "HTMLControl: Focusable Element is a Form Control");
                        if (listFormControls != null)
                        {
                            GlobalLogger.AddComment(GlobalLogger.VerboseLevel.LEVEL4, "HTMLControl: Constructing an HtmlFormControl instance.");
                            HtmlFormControl ctrl = ReadXmlFormControl(child);

                            GlobalLogger.AddComment(GlobalLogger.VerboseLevel.LEVEL4, "HTMLControl: Setting HtmlFormControl.HtmlFocusableIndex to: " + i);
                            ctrl.HtmlFocusableIndex = i;

                            GlobalLogger.AddComment(GlobalLogger.VerboseLevel.LEVEL4, "HTMLControl: Adding the HtmlFormControl instance to the listFormConstrols collection.");
                            listFormControls.Add(ctrl);

                            GlobalLogger.AddComment(GlobalLogger.VerboseLevel.LEVEL4, "HTMLControl: HtmlFormControl successfully added.");
                        }
                        break;

                    // Unknown child names are logged and ignored, but they still use up an index
                    // value.
                    default:
                        GlobalLogger.AddComment(GlobalLogger.VerboseLevel.LEVEL4, "HTMLControl: Focusable Element is an unhandled type: " + child.LocalName);
                        break;
                }

                GlobalLogger.AddComment(GlobalLogger.VerboseLevel.LEVEL4, "HTMLControl: Incrementing...");
            }
            GlobalLogger.AddComment(GlobalLogger.VerboseLevel.LEVEL4, "HTMLControl: Done Looping through Child Nodes.");
        }

        /// <summary>
        /// Returns the inner text of the first descendant with the given name, at any depth in
        /// document order, or null when none exists; a link without a title therefore gets a null
        /// title.
        /// </summary>
        private string GetInnerTextValue(XmlElement parent, string child_node_name)
        {
            XmlNodeList child_nodes = parent.GetElementsByTagName(child_node_name);

            if (child_nodes.Count < 1)
            {
                return null;
            }

            XmlNode child_node = child_nodes[0];

            if (child_node.NodeType != XmlNodeType.Element)
            {
                return null;
            }

            XmlElement child_elem = (XmlElement)child_node;

            return child_elem.InnerText;
        }

        /// <summary>
        /// Builds a link from its rect, title and href children. A missing rect leaves an empty
        /// Rectangle at 0,0 with zero size, and a missing title or href stays null.
        /// </summary>
        private HtmlLink ReadXmlLink(XmlElement linkElement)
        {
            Rectangle rect = new Rectangle();

            XmlNodeList rect_nodes = linkElement.GetElementsByTagName("rect");

            if (rect_nodes.Count > 0)
            {
                rect = ReadXmlRectangle((XmlElement)rect_nodes[0]);
            }

            string linkTitle = GetInnerTextValue(linkElement, "title");
            string linkHref = GetInnerTextValue(linkElement, "href");


            return new HtmlLink(this, linkTitle, linkHref, rect);
        }

        private HtmlFormControl ReadXmlFormControl(XmlElement formElement)
        {
            // Both attributes are required, because a missing one reads as an empty string, which
            // Parse rejects with FormatException. The handle is parsed as 64-bit; for hasfocus,
            // only the value 1 counts as focused and any other integer gives false.
            IntPtr ptr = new IntPtr(Int64.Parse(formElement.GetAttribute("hwnd")));

            bool hasFocus =  Int32.Parse(formElement.GetAttribute("hasfocus")) == 1;

            return new HtmlFormControl(ptr, hasFocus);
        }

        /// <summary>
        /// Reads an Xml elements' text value when the element expected to only
        /// contain one node (title, href, frame name).  Reads in chunks of 128 
        /// characters and concats.
        /// </summary>
        private string ReadElementText(XmlTextReader xmlReader)
        {
            string text = "";
            int readCount = 128;
            char[] charBuff = new char[readCount];
            int count = 0;

            // The loop ends on the first chunk shorter than 128. 300 characters are read as 128,
            // 128 and 44, while exactly 256 need a third call that returns 0 and adds nothing.
            do
            {
                // Read a chunk of chars into charBuff
                count = xmlReader.ReadChars(charBuff, 0, readCount);

                // Add that chunk to the text string.
                text += new String(charBuff, 0, count);
            }
            while (count==readCount);

            return text;
        }

        /// <summary>
        /// Scans the whole stream and hands each frame start tag to ReadXmlFrame. The returned
        /// count includes any frames that were already in listFrames.
        /// </summary>
        private int ReadXmlFrames(XmlTextReader framesReader, HtmlFrames listFrames)
        {
            while (framesReader.Read())
            {
                XmlNodeType nType = framesReader.NodeType;
                if (nType == XmlNodeType.Element && framesReader.Name == "frame")
                {
                    HtmlFrame nextFrame = ReadXmlFrame(framesReader);
                    if (nextFrame != null)
                    {
                        listFrames.Add(nextFrame);
                    }
                }
            }
            return listFrames.Count;
        }

        /// <summary>
        /// Expects the reader on a frame start tag. Attributes are checked by position, not
        /// searched for: hasfocus must come first and hwnd second, or the defaults stay.
        /// </summary>
        private HtmlFrame ReadXmlFrame(XmlTextReader framesReader)
        {
            bool end = false;

            // Set up defaults for Xml values in case they are not included.
            Rectangle rect = new Rectangle();
            string strFrameName = "";
            string strFrameURL = "";
            bool bFocus = false;
            IntPtr hWnd = IntPtr.Zero;

            // Get the hasfocus attribute
            if (framesReader.MoveToNextAttribute()
                && framesReader.Name == "hasfocus")
            {
                // Convert.ToBoolean accepts only the text "True" or "False", ignoring case, so a
                // numeric value throws FormatException.
                bFocus = Convert.ToBoolean(framesReader.Value);
            }

            // Get the hWnd attribute
            if (framesReader.MoveToNextAttribute()
                && framesReader.Name == "hwnd")
            {
                // The handle is read as a 32-bit integer, unlike the 64-bit parse used for form
                // controls.
                hWnd = (IntPtr)Convert.ToInt32(framesReader.Value);
            }

            // Move reader to child 
            framesReader.Read();

            // The loop stops at the first node that is not an element, such as the frame's end
            // tag. The element branches rely on the helpers advancing the reader; a child with
            // another name is skipped.
            while (!end)
            {
                if (framesReader.NodeType == XmlNodeType.Element)
                {
                    switch (framesReader.Name)
                    {
                        case "rect":
                            // The reader overload parses the attributes and then moves past the
                            // rect tag, so the loop next sees the following node.
                            rect = ReadXmlRectangle(framesReader);
                            break;
                        case "name":
                            strFrameName = ReadElementText(framesReader);
                            break;
                        case "src":
                            strFrameURL = ReadElementText(framesReader);
                            break;
                        default:
                            // Skip moves past the unknown child together with all of its content.
                            framesReader.Skip();
                            break;
                    }
                }
                else
                { // new element started.  Don't read it.  We're done.
                    end = true;
                }
            }

            // A frame is created even when fields are absent from the XML; those fields keep the
            // empty defaults set above.
            return new HtmlFrame(this, strFrameName, strFrameURL, rect, bFocus, hWnd);
        }

        /// <summary>
        /// Reads the node that follows the title tag. When its value is empty, as for an end tag,
        /// the title stays empty and the reader is not moved further; otherwise one more Read
        /// passes the end tag.
        /// </summary>
        private string ReadXmlTitle(XmlTextReader linksReader)
        {
            string title = "";
            if (linksReader.Read() && linksReader.Value != "")
            {
                title = linksReader.Value;
                linksReader.Read();
            }
            return title;
        }

        /// <summary>
        /// Unlike ReadXmlTitle, this takes the next node's value even when it is empty, and always
        /// reads one more node.
        /// </summary>
        private string ReadXmlHref(XmlTextReader linksReader)
        {
            string href = "";
            if (linksReader.Read())
            {
                href = linksReader.Value;
                // move past end of href element
                linksReader.Read();
            }
            return href;
        }

        /// <summary>
        /// Converts edge coordinates to position and size: left 10, top 20, right 110, bottom 70
        /// give a 100 by 50 rectangle at 10,20. All four attributes are required, since int.Parse
        /// rejects the empty string that GetAttribute returns for a missing one.
        /// </summary>
        private Rectangle ReadXmlRectangle(XmlElement rect_elem)
        {
            // get the left attribute
            int rectLeft = int.Parse(rect_elem.GetAttribute("left"));
            // get the top attribute
            int rectTop = int.Parse(rect_elem.GetAttribute("top"));
            // get the right attribute
            int rectRight = int.Parse(rect_elem.GetAttribute("right"));
            // get the bottom attribute
            int rectBottom = int.Parse(rect_elem.GetAttribute("bottom"));

            return new Rectangle(rectLeft, rectTop, rectRight - rectLeft, rectBottom - rectTop);
        }

        /// <summary>
        /// Streaming variant where attributes may come in any order, unknown ones are ignored and
        /// missing ones default to 0. With only right=50, the result is a 50-wide, zero-height
        /// rectangle at 0,0.
        /// </summary>
        private Rectangle ReadXmlRectangle(XmlTextReader xmlReader)
        {
            int rectLeft = 0;
            int rectTop = 0;
            int rectRight = 0;
            int rectBottom = 0;

            while (xmlReader.MoveToNextAttribute())
            {
                switch (xmlReader.Name)
                {
                    case "left":
                        rectLeft = Convert.ToInt32(xmlReader.Value);
                        break;
                    case "top":
                        rectTop = Convert.ToInt32(xmlReader.Value);
                        break;
                    case "right":
                        rectRight = Convert.ToInt32(xmlReader.Value);
                        break;
                    case "bottom":
                        rectBottom = Convert.ToInt32(xmlReader.Value);
                        break;
                    default:
                        break;
                }

            }
            // Leaves the attributes and moves to the node after the rect start tag, which is where
            // ReadXmlFrame continues.
            xmlReader.Read();

            return new Rectangle(rectLeft, rectTop, rectRight - rectLeft, rectBottom - rectTop);
        }

        /// <summary>
        /// The first node read must be the html element, and its first child must be a CDATA
        /// section. Anything else, including a leading XML declaration, returns an empty string.
        /// </summary>
        private string GetHTMLFromXML(XmlTextReader xmlReader)
        {
            string html = "";
            if (xmlReader.Read()
                && xmlReader.NodeType == XmlNodeType.Element
                && xmlReader.Name == "html")
            {
                if (xmlReader.Read()
                    && xmlReader.NodeType == XmlNodeType.CDATA)
                {
                    html = xmlReader.Value;

                    // Move to end of html element
                    xmlReader.Read();
                }
            }

            return html;
        }

        public bool SetFocusOnLinkAt(int iIndex)
        {
            // Re-queries the whole link collection and sends the chosen link's focusable index.
            // Only a return value of 1 counts as success; any other value gives false.
            Int32 iRetVal = SendMessage(Hwnd, HtmlControlMessages.DTMP_SETFOCUSABLECOLLECTIONFOCUS, 0, LinkCollection[iIndex].HtmlFocusableIndex);
            return iRetVal == 1;
        }

        public bool SetFocusOnControlAt(int iIndex)
        {
            // Works like the link version, but goes through the form control collection, which is
            // also re-queried on each call.
            Int32 iRetVal = SendMessage(Hwnd, HtmlControlMessages.DTMP_SETFOCUSABLECOLLECTIONFOCUS, 0, FormControlsCollection[iIndex].HtmlFocusableIndex);
            return iRetVal == 1;
        }

        public bool SetFocusOnControl(Control ctrl)
        {
            HtmlFormControls controls = FormControlsCollection;
            for (int i = 0; i < controls.Count; ++i)
            {
                IntPtr ptr = controls[i].Hwnd;
                // Controls are matched by window handle, compared as 64-bit values. The first
                // match wins, and false is returned when no handle matches.
                if (ptr.ToInt64() == ctrl.Hwnd.ToInt64())
                {
                    return SetFocusOnControlAt(i);
                }
            }
            return false;
        }

        public bool SetFocusOnFrameAt(int iIndex)
        {
            // Width of frame collection == Height of frame collection
            // so don't need to change iIndex (like we do with Links and Controls
            // collections).
            Int32 iRetVal = SendMessage(Hwnd, HtmlControlMessages.DTMP_SETFRAMESCOLLECTIONFOCUS, 0, iIndex);
            return iRetVal == 1;
        }

        public Point ViewportOrg
        {
            get
            {
                POINT pt;
                pt.x = 0; pt.y = 0;
                Int32 iRetVal = 0;
                // Only pt is used from this call; if the window does not fill it, the result stays
                // at 0,0.
                RemoteSendMessageW(Hwnd, (uint)HtmlControlMessages.DTMP_GETVIEWPORTORG,
                                    0, ref pt, 0,
                                    (uint)System.Runtime.InteropServices.Marshal.SizeOf(pt),
                                    ref iRetVal);
                return new Point(pt.x, pt.y);
            }
        }

        /// <summary>
        /// Queries the iexplore.exe process via a Send/Recieve
        /// Message combination for the collection of focusable links.
        /// </summary>
        /// <returns>A collection of links</returns>
        public HtmlLinks LinkCollection
        {
            get
            {
                GlobalLogger.AddComment(GlobalLogger.VerboseLevel.LEVEL3, "HtmlControl.LinkCollection: Creating a new HtmlLinks collection.");
                HtmlLinks list_links = new HtmlLinks();

                GlobalLogger.AddComment(GlobalLogger.VerboseLevel.LEVEL4, "HtmlControl.LinkCollection: SendMessage to iexplore.exe to get Focusable Elements collection size.");
                char[] xmlCollection = null;
                // First step: with wParam and lParam both 0, the window returns the XML length in
                // characters. Zero or a negative value means no data, and an empty collection is
                // returned.
                int iCollectionSize = SendMessage(Hwnd, HtmlControlMessages.DTMP_GETFOCUSABLECOLLECTIONFOCUS, 0, 0);
                GlobalLogger.AddComment(GlobalLogger.VerboseLevel.LEVEL4, "HtmlControl.LinkCollection: SendMessage to iexplore.exe completed.");

                if (iCollectionSize > 0)
                {
                    GlobalLogger.AddComment(GlobalLogger.VerboseLevel.LEVEL3, "HtmlControl.LinkCollection: Focusable Elements text has {0} characters.", iCollectionSize);

                    xmlCollection = new char[iCollectionSize];
                    int sizeOut = 0;

                    GlobalLogger.AddComment(GlobalLogger.VerboseLevel.LEVEL4, "HtmlControl.LinkCollection: SendMessage to iexplore.exe to get Focusable Elements collection data.");
                    // Second step: the same message with wParam set to that length copies the XML
                    // into the buffer, whose size is given in bytes as length times two.
                    RemoteSendMessageW(Hwnd, (uint)HtmlControlMessages.DTMP_GETFOCUSABLECOLLECTIONFOCUS,
                                        iCollectionSize, xmlCollection, 0, (uint)(iCollectionSize * 2),
                                        ref sizeOut);
                    GlobalLogger.AddComment(GlobalLogger.VerboseLevel.LEVEL4, "HtmlControl.LinkCollection: SendMessage to iexplore.exe completed.");
                }

                if (xmlCollection != null)
                {
                    GlobalLogger.AddComment(GlobalLogger.VerboseLevel.LEVEL4, "HtmlControl.LinkCollection: xmlCollection char[] is not null.");

                    GlobalLogger.AddComment(GlobalLogger.VerboseLevel.LEVEL4, "HtmlControl.LinkCollection: Constructing string from xmlCollection.");
                    // The last slot is excluded, so a length of 11 yields a 10-character string;
                    // DumpDebugDataChunk leaves out the same slot.
                    string linksString = new String(xmlCollection, 0, iCollectionSize - 1);

                    GlobalLogger.AddComment(GlobalLogger.VerboseLevel.LEVEL4, "HtmlControl.LinkCollection: Constructing StringReader from linksString.");
                    System.IO.StringReader linksReader = new System.IO.StringReader(linksString);

                    GlobalLogger.AddComment(GlobalLogger.VerboseLevel.LEVEL4, "HtmlControl.LinkCollection: Constructing XmlDocument instance.");
                    XmlDocument xml_doc = new XmlDocument();
                    // A null resolver keeps the document from fetching any external resources it
                    // references.
                    xml_doc.XmlResolver = null;

                    GlobalLogger.AddComment(GlobalLogger.VerboseLevel.LEVEL4, "HtmlControl.LinkCollection: Loading the xml_doc data.");
                    // Writes the raw XML to a file before parsing, so the payload is on disk even
                    // when Load throws.
                    string filename = DumpDebugDataChunk(xmlCollection);

                    GlobalLogger.AddComment(GlobalLogger.VerboseLevel.LEVEL4, "HtmlControl.LinkCollection: Wrote XML Data to: " + filename);

                    xml_doc.Load(linksReader);
                    GlobalLogger.AddComment(GlobalLogger.VerboseLevel.LEVEL4, "HtmlControl.LinkCollection: xml_doc Loaded Successfully.");

                    GlobalLogger.AddComment(GlobalLogger.VerboseLevel.LEVEL4, "HtmlControl.LinkCollection: Calling ProcessFocusableXMLData.");
                    // With a null form list, only links are collected.
                    ProcessFocusableXMLData(xml_doc, list_links, null);

                    GlobalLogger.AddComment(GlobalLogger.VerboseLevel.LEVEL4, "HtmlControl.LinkCollection: ProcessFocusableXMLData Completed.");
                }
                else
                {
                    GlobalLogger.AddComment(GlobalLogger.VerboseLevel.LEVEL3, "HtmlControl.LinkCollection: *** xmlCollection char[] is null ***");
                }

                // Return result
                return list_links;
            }
        }

        public HtmlFrames FrameCollection
        {
            get
            {
                HtmlFrames list_frames = new HtmlFrames();
                char[] xmlCollection = null;
                // Uses the same length-then-data exchange as LinkCollection with the frames
                // message, but parses with a forward-only XmlTextReader because frames are read
                // node by node.
                int iCollectionSize = SendMessage(Hwnd, HtmlControlMessages.DTMP_GETFRAMESCOLLECTIONXML, 0, 0);

                if (iCollectionSize > 0)
                {
                    xmlCollection = new char[iCollectionSize];
                    int sizeOut = 0;

                    RemoteSendMessageW(Hwnd, (uint)HtmlControlMessages.DTMP_GETFRAMESCOLLECTIONXML,
                                        iCollectionSize, xmlCollection, 0, (uint)(iCollectionSize * 2),
                                        ref sizeOut);
                }


                if (xmlCollection != null)
                {
                    string framesString = new String(xmlCollection, 0, iCollectionSize - 1);
                    System.IO.StringReader framesStringReader = new System.IO.StringReader(framesString);

                    XmlTextReader framesReader = new XmlTextReader(framesStringReader);
                    framesReader.XmlResolver = null;
                    ReadXmlFrames(framesReader, list_frames);
                }

                // Return result
                return list_frames;
            }
        }

        /// <summary>
        /// Searches the HTML for focusable form control elements
        /// </summary>
        public HtmlFormControls FormControlsCollection
        {
            get
            {
                GlobalLogger.AddComment(GlobalLogger.VerboseLevel.LEVEL3, "HtmlControl.FormControlsCollection: Creating a new HtmlFormControls collection.");
                HtmlFormControls list_forms = new HtmlFormControls();

                char[] xmlCollection = null;

                GlobalLogger.AddComment(GlobalLogger.VerboseLevel.LEVEL4, "HtmlControl.FormControlsCollection: SendMessage to determine size of XML Chunk.");
                // Requests the same focusable XML as LinkCollection. Only the null links list
                // passed at the processing step differs, and this path writes no debug file.
                int iCollectionSize = SendMessage(Hwnd, HtmlControlMessages.DTMP_GETFOCUSABLECOLLECTIONFOCUS, 0, 0);
                GlobalLogger.AddComment(GlobalLogger.VerboseLevel.LEVEL4, "HtmlControl.FormControlsCollection: XML Data Chunk Size: " + iCollectionSize);

                if (iCollectionSize > 0)
                {
                    GlobalLogger.AddComment(GlobalLogger.VerboseLevel.LEVEL3, "HtmlControl.FormControlsCollection: XML Data Chunk is > 0");

                    xmlCollection = new char[iCollectionSize];
                    int sizeOut = 0;

                    GlobalLogger.AddComment(GlobalLogger.VerboseLevel.LEVEL4, "HtmlControl.FormControlsCollection: SendMessage to get the XML Data Chunk.");
                    RemoteSendMessageW(Hwnd, (uint)HtmlControlMessages.DTMP_GETFOCUSABLECOLLECTIONFOCUS,
                                        iCollectionSize, xmlCollection, 0, (uint)(iCollectionSize * 2),
                                        ref sizeOut);
                    GlobalLogger.AddComment(GlobalLogger.VerboseLevel.LEVEL4, "HtmlControl.FormControlsCollection: SendMessage Completed.");
                }

                if (xmlCollection != null)
                {
                    GlobalLogger.AddComment(GlobalLogger.VerboseLevel.LEVEL4, "HtmlControl.FormControlsCollection: xmlCollection is not null.");

                    string linksString = new String(xmlCollection, 0, iCollectionSize - 1);
                    GlobalLogger.AddComment(GlobalLogger.VerboseLevel.LEVEL4, "HtmlControl.FormControlsCollection: Constructing StringReader from xmlCollection char[].");
                    System.IO.StringReader linksReader = new System.IO.StringReader(linksString);

                    GlobalLogger.AddComment(GlobalLogger.VerboseLevel.LEVEL4, "HtmlControl.FormControlsCollection: Creating XmlDocument instance.");
                    XmlDocument xml_doc = new XmlDocument();
                    xml_doc.XmlResolver = null;

                    GlobalLogger.AddComment(GlobalLogger.VerboseLevel.LEVEL4, "HtmlControl.FormControlsCollection: Loading XmlDocument from StringReader.");
                    xml_doc.Load(linksReader);

                    GlobalLogger.AddComment(GlobalLogger.VerboseLevel.LEVEL4, "HtmlControl.FormControlsCollection: Calling ProcessFocusableXMLData.");
                    // With a null links list, only form controls are kept.
                    ProcessFocusableXMLData(xml_doc, null, list_forms);

                    GlobalLogger.AddComment(GlobalLogger.VerboseLevel.LEVEL4, "HtmlControl.FormControlsCollection: ProcessFocusableXMLData Completed.");
                }
                else
                {
                    GlobalLogger.AddComment(GlobalLogger.VerboseLevel.LEVEL3, "HtmlControl.FormControlsCollection: XML Document received from iexplore.exe is NULL.");
                }
                GlobalLogger.AddComment(GlobalLogger.VerboseLevel.LEVEL4, "HtmlControl.FormControlsCollection: Completed.");

                // Return result
                return list_forms;
            }
        }

        /// <summary>
        /// Requests the html source of the web page from IEMobile via an
        /// IPC SendMessage.
        /// </summary>
        public string Html
        {
            get
            {
                char[] xmlCollection = null;
                // Uses the same length-then-data exchange; the payload wraps the page source in an
                // html element whose CDATA GetHTMLFromXML extracts.
                int iCollectionSize = SendMessage(Hwnd, HtmlControlMessages.DTMP_GETHTMLCOLLECTIONXML, 0, 0);

                if (iCollectionSize > 0)
                {
                    xmlCollection = new char[iCollectionSize];
                    int sizeOut = 0;

                    RemoteSendMessageW(Hwnd, (uint)HtmlControlMessages.DTMP_GETHTMLCOLLECTIONXML,
                                        iCollectionSize, xmlCollection, 0, (uint)(iCollectionSize * 2),
                                        ref sizeOut);
                }
                if (xmlCollection != null)
                {
                    string htmlString = new String(xmlCollection, 0, iCollectionSize - 1);
                    System.IO.StringReader htmlReader = new System.IO.StringReader(htmlString);

                    XmlTextReader xmlReader = new XmlTextReader(htmlReader);
                    xmlReader.XmlResolver = null;
                    return GetHTMLFromXML(xmlReader);
                }

                // An empty string, not null, is returned when the window reports no data.
                return "";
            }
        }

        /// <summary>
        /// Writes all but the last character of data to a file named from LogUtils.VirtualRelease,
        /// a random non-negative number and ".dat", and returns that name.
        /// </summary>
        private static string DumpDebugDataChunk(char[] data)
        {
            try
            {
                System.Random rand = new Random();

                string tmpFileName = LogUtils.VirtualRelease + rand.Next() + ".dat";
                GlobalLogger.AddComment(GlobalLogger.VerboseLevel.LEVEL4, "HtmlControl: DumpDebugDataChunk -- Writing Debug Data Chunk to: " + tmpFileName);

                using (System.IO.StreamWriter sw = new System.IO.StreamWriter(tmpFileName))
                {
                    for (int i = 0; i<data.Length-1; i++)
                    {
                        sw.Write(data[i]);
                    }
                    sw.Flush();
                }

                GlobalLogger.AddComment(GlobalLogger.VerboseLevel.LEVEL4, "HtmlControl: DumpDebugDataChunk -- Done Writing Debug Data Chunk.");
                return tmpFileName;
            }
            catch (Exception ex)
            {
                // Any exception is logged and swallowed, and the fixed text below is returned in
                // place of a file name, so callers never see the failure.
                GlobalLogger.AddComment(GlobalLogger.VerboseLevel.LEVEL4, "HtmlControl: DumpDebugDataChunk -- Failed to Write File");
                GlobalLogger.AddComment(GlobalLogger.VerboseLevel.LEVEL4, "HtmlControl: DumpDebugDataChunk -- Exception: " + ex.GetType().FullName);
                GlobalLogger.AddComment(GlobalLogger.VerboseLevel.LEVEL4, "HtmlControl: DumpDebugDataChunk -- " + ex.Message);
            }
            return "ERROR WRITING FILE";
        }

    }
}
