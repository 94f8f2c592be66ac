/*
 * Checks the MobilityToolKit wrappers against windows created through DeviceSetup. The wrappers
 * covered are an HTML view, a virtual list view, a finder for controls inside a list view,
 * menu-order checks and IdnString. Each test class inherits OnTheScreen, so
 * DeviceSetup.DestroyWindows runs before and after every test. xUnit builds a fresh class instance
 * per test, so no window outlives its test. Helpers such as Page and List create the windows, load
 * their text and values, and hand them to the wrapper. Tests then read through the wrapper and use
 * DeviceSetup.Get to check what a call changed in the window.
 */
using System;
using System.Drawing;
using System.IO;
using Microsoft.MobileDevices.MobilityToolKit;
using Microsoft.MobileDevices.MobilityToolKit.PocketPC;
using Microsoft.WindowsCE.Datk;
using Microsoft.WindowsCE.StandIns;
using Microsoft.WindowsCE.Utils;
using Xunit;

namespace Microsoft.MobileDevices.Tests
{
    /// <summary>Each test places its own windows on the stand-in screen.</summary>
    public abstract class OnTheScreen : IDisposable
    {
        protected OnTheScreen()
        {
            // Clears windows left by any earlier test before this class creates its own.
            DeviceSetup.DestroyWindows();
        }

        public void Dispose()
        {
            // Runs after each test, so windows made here don't show up in the next test.
            DeviceSetup.DestroyWindows();
        }
    }

    public class HtmlControlTests : OnTheScreen
    {
        private static IntPtr Page()
        {
            IntPtr view = DeviceSetup.CreateWindow("DISPLAYCLASS", IntPtr.Zero, 0, new Rectangle(0, 26, 240, 268), true);
            // Links and controls alternate in one focusable list, so their HtmlFocusableIndex
            // values interleave. Link 0 is 0, control 4660 is 1, link 1 is 2 and control 4661 is
            // 3.
            DeviceSetup.Set(view, DeviceSetup.Text.Focusable, "<focusable>"
                + "<link><title>Home</title><href>http://a/</href><rect left=\"10\" top=\"20\" right=\"50\" bottom=\"30\"/></link>"
                + "<control hwnd=\"4660\" hasfocus=\"1\"/>"
                + "<link><title>日本語のリンク</title><href>http://a/news</href></link>"
                + "<control hwnd=\"4661\" hasfocus=\"0\"/></focusable>");
            // This list gives hasfocus as true/false, while the focusable list uses 1/0. Only the
            // first frame has a rect, and the second has a title that contains markup.
            DeviceSetup.Set(view, DeviceSetup.Text.Frames, "<frames>"
                + "<frame hasfocus=\"true\" hwnd=\"77\"><rect left=\"0\" top=\"0\" right=\"240\" bottom=\"100\"/><name>top</name><src>http://a/top</src></frame>"
                + "<frame hasfocus=\"false\" hwnd=\"78\"><title>Main <b>page</b></title><name>main</name><src>http://a/main</src></frame></frames>");
            // The page is in CDATA, so the ampersand and the Japanese text reach Html exactly as
            // written.
            DeviceSetup.Set(view, DeviceSetup.Text.Html, "<html><![CDATA[<p>Hello & welcome, ようこそ</p>]]></html>");
            DeviceSetup.Set(view, DeviceSetup.Value.ViewportX, 5);
            DeviceSetup.Set(view, DeviceSetup.Value.ViewportY, 120);
            return view;
        }

        [Fact]
        public void ReadsThePageShownInTheView()
        {
            HtmlControl html = new HtmlControl(new Control(Page()));

            HtmlLinks links = html.LinkCollection;
            Assert.Equal(2, links.Count);
            Assert.Equal("Home", links[0].Title);
            Assert.Equal("http://a/", links[0].Href);
            // rect right 50 and bottom 30 give width 50-10=40 and height 30-20=10, so the edges
            // become Rectangle(x, y, width, height).
            Assert.Equal(new Rectangle(10, 20, 40, 10), links[0].Rect);
            Assert.Equal(0, links[0].HtmlFocusableIndex);
            // Non-ASCII link titles come through unchanged.
            Assert.Equal("日本語のリンク", links[1].Title);
            Assert.Equal(2, links[1].HtmlFocusableIndex);

            HtmlFormControls controls = html.FormControlsCollection;
            Assert.Equal(2, controls.Count);
            Assert.Equal(new IntPtr(4660), controls[0].Hwnd);
            Assert.True(controls[0].HasFocus);
            Assert.Equal(1, controls[0].HtmlFocusableIndex);
            Assert.False(controls[1].HasFocus);
            Assert.Equal(3, controls[1].HtmlFocusableIndex);

            HtmlFrames frames = html.FrameCollection;
            Assert.Equal(2, frames.Count);
            Assert.Equal("top", frames[0].Name);
            Assert.Equal("http://a/top", frames[0].Url);
            Assert.Equal(new Rectangle(0, 0, 240, 100), frames[0].Rect);
            Assert.True(frames[0].HasFocus);
            Assert.Equal(new IntPtr(77), frames[0].Hwnd);
            Assert.Equal("main", frames[1].Name);
            Assert.Equal("http://a/main", frames[1].Url);
            Assert.False(frames[1].HasFocus);

            Assert.Equal("<p>Hello & welcome, ようこそ</p>", html.Html);
            // ViewportX and ViewportY, set to 5 and 120 in Page, are read back as one Point.
            Assert.Equal(new Point(5, 120), html.ViewportOrg);
        }

        [Fact]
        public void SetsFocusInTheView()
        {
            IntPtr view = Page();
            // This constructor takes the raw handle, while the other test wraps it in a Control
            // first.
            HtmlControl html = new HtmlControl(view);

            Assert.True(html.SetFocusOnLinkAt(1));
            // Link 1 sits at focusable index 2, so that is what the view records as focused.
            Assert.Equal(2, DeviceSetup.Get(view, DeviceSetup.Value.HtmlFocus));
            Assert.True(html.SetFocusOnControlAt(0));
            Assert.Equal(1, DeviceSetup.Get(view, DeviceSetup.Value.HtmlFocus));
            // A control can also be found by its handle: 4661 is focusable index 3.
            Assert.True(html.SetFocusOnControl(new Control(new IntPtr(4661))));
            Assert.Equal(3, DeviceSetup.Get(view, DeviceSetup.Value.HtmlFocus));
            // Handle 999 is not on the page, so the call returns false instead of throwing.
            Assert.False(html.SetFocusOnControl(new Control(new IntPtr(999))));
            // Only two links exist, so index 2 throws, whereas SetFocusOnFrameAt(2) just returns
            // false.
            Assert.Throws<ArgumentOutOfRangeException>(() => html.SetFocusOnLinkAt(2));

            Assert.True(html.SetFocusOnFrameAt(1));
            // Frame focus is recorded by the frame's own index, not by a focusable index.
            Assert.Equal(1, DeviceSetup.Get(view, DeviceSetup.Value.FrameFocus));
            Assert.False(html.SetFocusOnFrameAt(2));
        }

        [Fact]
        public void AnEmptyViewAndOtherWindows()
        {
            HtmlControl empty = new HtmlControl(DeviceSetup.CreateWindow("DISPLAYCLASS", IntPtr.Zero, 0, new Rectangle(0, 0, 240, 320), true));
            Assert.Equal(0, empty.LinkCollection.Count);
            Assert.Equal(0, empty.FormControlsCollection.Count);
            Assert.Equal(0, empty.FrameCollection.Count);
            // With nothing set on the window, every collection is empty and Html is an empty
            // string, not null.
            Assert.Equal("", empty.Html);

            IntPtr list = DeviceSetup.CreateWindow("SysListView32", IntPtr.Zero, 0, new Rectangle(0, 0, 240, 320), true);
            Assert.Throws<ArgumentException>(() => new HtmlControl(new Control(list)));
        }
    }

    public class VirtualListViewTests : OnTheScreen
    {
        /// <summary>
        /// Builds a dialog with a VirtualListView child holding count items, each with text "Item
        /// i" and label "Label i". It then sets the items per page, the columns and the page-down
        /// item that the paging tests depend on.
        /// </summary>
        private static VirtualListView List(int count, int style, int itemsPerPage, int columns, int pageDownItem)
        {
            IntPtr dialog = DeviceSetup.CreateWindow("Dialog", IntPtr.Zero, 0, new Rectangle(0, 0, 240, 320), true);
            IntPtr list = DeviceSetup.CreateWindow("VirtualListView", dialog, style, new Rectangle(0, 26, 240, 268), true);
            for (int i = 0; i < count; i++)
            {
                DeviceSetup.Add(list, "Item " + i, "Label " + i, IntPtr.Zero);
            }
            DeviceSetup.Set(list, DeviceSetup.Value.ItemsPerPage, itemsPerPage);
            DeviceSetup.Set(list, DeviceSetup.Value.Columns, columns);
            DeviceSetup.Set(list, DeviceSetup.Value.PageDownItem, pageDownItem);
            return new VirtualListView(new Control(list));
        }

        [Fact]
        public void ReadsAPlainList()
        {
            VirtualListView list = List(5, 0, 0, 1, 0);
            Assert.Equal(5, list.Count);
            // Items and SelectedIndices expose ToArray, so their order is checked against plain
            // object arrays.
            Assert.Equal(new object[] { "Item 0", "Item 1", "Item 2", "Item 3", "Item 4" }, list.Items.ToArray());
            Assert.Equal("Label 3", list.ItemLabels[3]);
            // Nothing was selected yet, so focus and selection start on item 0.
            Assert.Equal(0, list.FocusedItem);
            Assert.Equal(new object[] { 0 }, list.SelectedIndices.ToArray());
            Assert.Equal("Item 0", list.SelectedItems[0].ToString());
            Assert.Equal(0, list.ItemsPerPage);
            Assert.Equal(1, list.ColumnsPerPage);
            Assert.Equal(0, list.PageDownItemDesired);
            Assert.Equal(3, list.FindItemByString("Item 3", VirtualListView.MatchType.ExactMatch, VirtualListView.LabelType.NoLabel));
            // SubStrMatch finds "em 4" inside "Item 4".
            Assert.Equal(4, list.FindItemIndexByString("em 4", VirtualListView.MatchType.SubStrMatch));
            // With UseLabel the search runs over labels, so "Label 2" finds index 2.
            Assert.Equal(2, list.FindItemByString("Label 2", VirtualListView.MatchType.ExactMatch, VirtualListView.LabelType.UseLabel));
            // ExactMatch on "Item" matches no full item text and returns -1.
            Assert.Equal(-1, list.FindItemIndexByString("Item", VirtualListView.MatchType.ExactMatch));
            // ToString lists each item as "[index] : text" and then adds summary lines such as
            // Count and FocusedItem.
            Assert.StartsWith("[0] : Item 0\n[1] : Item 1\n", list.ToString());
            Assert.Contains("Count = 5\nFocusedItem = Item 0\n", list.ToString());
            // Parent is the dialog window, which is not a list, so the constructor refuses it.
            Assert.Throws<ArgumentException>(() => new VirtualListView(list.Parent));
        }

        [Fact]
        public void SelectsAndPressesItemsByKeys()
        {
            VirtualListView list = List(5, 0, 0, 1, 0);
            list.SetItemSelected(3);
            Assert.Equal(3, list.FocusedItem);
            Assert.True(list.GetItemSelected(3));
            // Selecting by text returns the index it moved to, and focus follows it.
            Assert.Equal(1, list.SetItemSelected("Item 1", VirtualListView.MatchType.ExactMatch));
            Assert.Equal(1, list.FocusedItem);
            // SetItemLabelSelected matches against labels: "bel 4" is inside "Label 4".
            Assert.Equal(4, list.SetItemLabelSelected("bel 4", VirtualListView.MatchType.SubStrMatch));
            Assert.Equal(4, list.FocusedItem);
            Assert.Equal(2, list.PressItemByString("Item 2", VirtualListView.MatchType.ExactMatch));
            // Pressing is recorded on the list window, where DeviceSetup.Get reads it back.
            Assert.Equal(2, DeviceSetup.Get(list.Hwnd, DeviceSetup.Value.Pressed));

            // A search that finds nothing throws DatkException. Only a range error on an index
            // throws ArgumentOutOfRangeException.
            Assert.Throws<DatkException>(() => list.SetItemSelected("Item 9", VirtualListView.MatchType.ExactMatch));
            Assert.Throws<DatkException>(() => list.PressItemByString("Nothing", VirtualListView.MatchType.SubStrMatch));
            Assert.Throws<ArgumentOutOfRangeException>(() => list.SetItemSelected(5));
        }

        [Fact]
        public void PagesWithTheSoftKeyAndBack()
        {
            // Ten items at four per page put item 9 on the third page, so selecting it means
            // paging forward and selecting 2 means paging back.
            VirtualListView list = List(10, 0x1, 4, 1, 0);
            list.SetItemSelected(9);
            Assert.Equal(9, list.FocusedItem);
            list.SetItemSelected(2);
            Assert.Equal(2, list.FocusedItem);
        }

        [Fact]
        public void PagesWithThePageDownItem()
        {
            // Twelve items at five per page, with page-down item 1. Items 6 and 11 lie on later
            // pages and item 1 is back on the first.
            VirtualListView list = List(12, 0x1, 5, 1, 1);
            list.SetItemSelected(6);
            Assert.Equal(6, list.FocusedItem);
            list.SetItemSelected(11);
            Assert.Equal(11, list.FocusedItem);
            list.SetItemSelected(1);
            Assert.Equal(1, list.FocusedItem);

            // From the "More..." entry, Enter first opens the next page.
            DeviceSetup.Set(list.Hwnd, DeviceSetup.Value.Focus, -1);
            list.SetItemSelected(5);
            Assert.Equal(5, list.FocusedItem);
        }

        [Fact]
        public void MovesAcrossAndDownAGrid()
        {
            // Nine items per page in three columns. Item 7 is row 2, column 1 (7/3 and 7%3), item
            // 3 is row 1, column 0, and item 10 is past the first nine, so it is on the next page.
            VirtualListView list = List(12, 0, 9, 3, 0);
            list.SetItemSelected(7);
            Assert.Equal(7, list.FocusedItem);
            list.SetItemSelected(3);
            Assert.Equal(3, list.FocusedItem);
            list.SetItemSelected(10);
            Assert.Equal(10, list.FocusedItem);
        }
    }

    public class WindowFinderInListViewTests : OnTheScreen
    {
        private IntPtr list;
        /// <summary>
        /// The hidden button attached to each of the three list items, in item order.
        /// </summary>
        private IntPtr[] buttons = new IntPtr[3];

        /// <summary>
        /// Three items of 20 pixels from y 50; each has a hidden button that a click inside it
        /// shows: on the right of the first, the left of the second, the middle of the third.
        /// </summary>
        public WindowFinderInListViewTests()
        {
            // The list starts at y 50, so with 20-pixel items they span 50-70, 70-90 and 90-110.
            // Each button's rect sits inside one of those bands.
            list = DeviceSetup.CreateWindow("SysListView32", IntPtr.Zero, 0, new Rectangle(0, 50, 240, 200), true);
            Rectangle[] places = { new Rectangle(220, 50, 20, 20), new Rectangle(0, 70, 20, 20), new Rectangle(100, 90, 40, 20) };
            string[] names = { "Wi-Fi", "Bluetooth", "Phone" };
            for (int i = 0; i < 3; i++)
            {
                buttons[i] = DeviceSetup.CreateWindow("CloseButton", list, 0, places[i], false);
                // Each item is added with no label and linked to its button.
                DeviceSetup.Add(list, names[i], null, buttons[i]);
            }
        }

        [Fact]
        public void FindsTheControlOfAnItemByText()
        {
            // No position is given, yet finding the third item's middle button succeeds.
            WindowFinderInListView finder = new WindowFinderInListView("CloseButton", new IdnString("Phone"));
            Assert.Equal(list, finder.ListView.Hwnd);
            Assert.Equal(buttons[2], finder.FindControl().Hwnd);
            // The finder leaves the list's focus on the item it matched, index 2.
            Assert.Equal(2, DeviceSetup.Get(list, DeviceSetup.Value.Focus));
        }

        [Fact]
        public void ClicksThePositionOfTheItemAtAnIndex()
        {
            // Right clicks the right part of item 0, which shows the button at x 220-240.
            Assert.Equal(buttons[0], new WindowFinderInListView("CloseButton", 0, WindowFinderInListView.Position.Right).FindControl().Hwnd);
            // Hiding the button that was just found means the next lookup succeeds only if its own
            // click shows the target button.
            DeviceSetup.Set(buttons[0], DeviceSetup.Value.Visible, 0);
            Assert.Equal(buttons[1], new WindowFinderInListView("CloseButton", 1, WindowFinderInListView.Position.Left).FindControl().Hwnd);
            DeviceSetup.Set(buttons[1], DeviceSetup.Value.Visible, 0);
            Assert.Equal(buttons[0], new WindowFinderInListView("CloseButton", new IdnString("Wi-Fi"), WindowFinderInListView.Position.NearRight).FindControl().Hwnd);
            Assert.Equal(0, DeviceSetup.Get(list, DeviceSetup.Value.Focus));
        }

        [Fact]
        public void UnknownItemsAreRefused()
        {
            // No item has the text Camera, so FindControl throws ArgumentException.
            Assert.Throws<ArgumentException>(() => new WindowFinderInListView("CloseButton", new IdnString("Camera")).FindControl());
            // A finder built with no arguments has nothing to look for and throws as well.
            Assert.Throws<ArgumentException>(() => new WindowFinderInListView().FindControl());
            Assert.Throws<DatkException>(() => new WindowFinderInListView("CloseButton", 1).FindControl());
        }
    }

    public class VerificationHelpersTests
    {
        private static ContextMenu Menu(params string[] texts)
        {
            ContextMenu menu = new ContextMenu();
            foreach (string text in texts)
            {
                // A null text produces the item that the tests treat as a separator.
                menu.MenuItems.Add(new MenuItem(text));
            }
            return menu;
        }

        private static IdnString[] Expected(params string[] texts)
        {
            // Nulls stay null so expected lists can mark separator slots.
            return Array.ConvertAll(texts, text => text == null ? null : new IdnString(text));
        }

        [Fact]
        public void ComparesMenusWithoutSeparators()
        {
            ContextMenu menu = Menu("Open", null, "Delete");
            // The null-text item is skipped, so Open then Delete matches.
            Assert.True(VerificationHelpers.VerifyMenuItemsOrderWithoutSeparator(menu, Expected("Open", "Delete")));
            Assert.False(VerificationHelpers.VerifyMenuItemsOrderWithoutSeparator(menu, Expected("Delete", "Open")));
            // A shorter expected list does not match, so every remaining item must be accounted
            // for.
            Assert.False(VerificationHelpers.VerifyMenuItemsOrderWithoutSeparator(menu, Expected("Open")));
        }

        [Fact]
        public void ComparesMenusWithSeparators()
        {
            ContextMenu menu = Menu("Open", null, "Delete");
            Assert.True(VerificationHelpers.VerifyMenuItemsOrderWithSeparator(menu, Expected("Open", null, "Delete")));
            // Here null must match the null-text item at the same position, so moving it to the
            // end fails.
            Assert.False(VerificationHelpers.VerifyMenuItemsOrderWithSeparator(menu, Expected("Open", "Delete", null)));
            Assert.False(VerificationHelpers.VerifyMenuItemsOrderWithSeparator(menu, Expected("Open", null)));
            // The menu has no separator, so an expected null at index 1 fails against Delete.
            Assert.False(VerificationHelpers.VerifyMenuItemsOrderWithSeparator(Menu("Open", "Delete"), Expected("Open", null)));
        }
    }

    public class IdnStringTests
    {
        [Fact]
        public void FixedAndLoadedStrings()
        {
            Assert.Equal("Fixed", (string)new IdnString("Fixed"));
            using (TempFolder folder = new TempFolder())
            {
                string module = folder.File("shellres.dll", "100=Open\n101=Close all\n");
                // The .mui file sits beside the module, is named for the device language, and
                // holds only id 100.
                folder.File("shellres.dll." + DeviceInformation.Device.LanguageHex + ".mui", "100=開く\n");

                // Passing false reads the module file itself, which has id 101.
                Assert.Equal("Close all", (string)new IdnString(module, "101", false));
                // The default form reads the language .mui file, so id 100 resolves to the
                // Japanese text.
                Assert.Equal("開く", new IdnString(module, "100").ToString());
                // The .mui file lacks 101, and the default form throws instead of falling back to
                // the module.
                Assert.Throws<ArgumentException>(() => (string)new IdnString(module, "101"));
                Assert.Throws<ArgumentException>(() => (string)new IdnString(module, "999", false));
                // A module path with no file behind it also throws ArgumentException.
                Assert.Throws<ArgumentException>(() => (string)new IdnString(Path.Combine(folder.Path, "none.dll"), "100", false));
            }
        }
    }
}
