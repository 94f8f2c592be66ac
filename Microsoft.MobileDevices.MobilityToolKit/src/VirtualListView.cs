using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.WindowsCE.Datk;
using Microsoft.WindowsCE.Win32API;
using Microsoft.MobileDevices.Utils;

namespace Microsoft.MobileDevices.MobilityToolKit
{
	using Win32 = Microsoft.WindowsCE.Win32API.Win32;

	/// <summary>
	/// Provides an object implementation of the virtually accessed ListView.
	/// </summary>
	public class VirtualListView : ListControl
	{
		// Constants 
		private const int maximumTextLength = 256;

		// P/Invoke
		[DllImport("lucy_ce.dll", EntryPoint="FindVirtualListViewItemByStringHwnd")]
		internal static extern int FindItemByString(
			IntPtr hwnd,
			string itemName,
			int comparemethod,
			bool label
			);

		[DllImport("lucy_ce.dll", EntryPoint="GetCurrentVirtualListViewIndex", SetLastError=true)]
		internal static extern Int32 GetCurrentVirtualListViewIndex(
			System.String windowName
			);

		[DllImport("lucy_ce.dll", EntryPoint="GetVirtualListViewStringByIndex")]
		internal static extern bool GetItemStringByIndex(
			System.String windowName,
			uint iRow,
			System.Text.StringBuilder txtValue,
			uint SizeOfBuff,
			bool label
			);

		[DllImport("lucy_ce.dll", EntryPoint="GetVirtualListViewLength", SetLastError=true)]
		internal static extern Int32 GetListViewLength(
			System.String windowName
			);

		public enum VirtualListViewMessages
		{
			VLVM_GETPAGEITEMCOUNT = (Win32.WM_USER + 15),
			VLVM_GETPAGECOLUMNCOUNT = (Win32.WM_USER + 16),
			VLVM_ISPAGEDOWNITEMDESIRED = (Win32.WM_USER + 17)
		};

		public enum LabelType
		{
			NoLabel = 0,
			UseLabel = 1
		};

		/// <summary>
		/// Matching effect for finding virtual ListView items.
		/// </summary>
		public enum MatchType
		{
			/// <summary>
			/// The string found must be an exact match.
			/// </summary>
			ExactMatch = 0,
			/// <summary>The string found can contain additional characters before or after the search string.
			/// For example, if the search text is "line", the found string can be "line" or "outline".
			/// </summary>
			SubStrMatch = 1
		};

		/// <summary>
		/// Gets the name of the class used for construction of invisible windows.
		/// </summary>
		public static string ClassMapName
		{
			get
			{
				return ClassNames.VirtualListView;
			}
		}

		private int pagingStyle = 0x1;

		/// <summary>
		/// Initializes a new instance of the VirtualListView class for the ListView control with the specified window handle.
		/// </summary>
		/// <param name="hwnd">Window handle to the VirtualListView control.</param>
		public VirtualListView(IntPtr hwnd) : base(hwnd) { }

		/// <summary>
		/// Initializes a new instance of the VirtualListView class for an object that corresponds to the specified control.
		/// </summary>
		/// <param name="control">Control corresponding to a ListView control.</param>
		public VirtualListView(Control control) : this(control.Hwnd)
		{
			// Is this really a list view?
			if (!ClassNameMap.Contains(GetType(), control.ClassName))
				throw new System.ArgumentException("VirtualListView(Control control): Argument is not a VirtualListView.", "control");
		}

		/// <summary>
		/// Gets the number of ListViewItems in the ListView control.
		/// </summary>
		public int Count
		{
			get
			{
				// A null window name is passed, so the native helper has to locate the list view
				// on its own rather than through Hwnd.
				String windowName = null; 
				int length = GetListViewLength(windowName);

				// A negative length is the native error signal. Zero is a valid count for an empty
				// list.
				if (length < 0)
					throw new DatkException("ListViewItem.Count (get): LVM_GETITEMCOUNT IDS_ERROR_GENERIC_WIN32");

				return length;
			}
		}

		/// <summary>
		/// Gets the number of columns in each logical page (i.e. screenful) of list view items
		/// </summary>
		public int ColumnsPerPage
		{
			get
			{
				int columnsPerPage = Win32.SendMessage(Hwnd, (int) VirtualListViewMessages.VLVM_GETPAGECOLUMNCOUNT, 0 ,0);

				GlobalLogger.AddComment (GlobalLogger.VerboseLevel.VERBOSE, "ColumnsPerPage: {0} columns per page", columnsPerPage);

				return columnsPerPage;
			}
		}

		/// <summary>
		/// Returns the index of the first item to show on the next screenful of items to be shown
		/// </summary>
		public int PageDownItemDesired
		{
			get
			{
				int pageDownItem = Win32.SendMessage(Hwnd, (int) VirtualListViewMessages.VLVM_ISPAGEDOWNITEMDESIRED, 0 ,0);

				GlobalLogger.AddComment (GlobalLogger.VerboseLevel.VERBOSE, "PageDownItemDesired: {0} page down item desired", pageDownItem);

				return pageDownItem;
			}
		}

		/// <summary>
		/// Gets the index of the focused item in the VirtualListView control.
		/// </summary>
		public int FocusedItem
		{
			get
			{
				// LVM_GETNEXTITEM with LVNI_SELECTED
				int focusItem = Win32.SendMessage(Hwnd, 0x100C, -1, 0x0002);

				GlobalLogger.AddComment (GlobalLogger.VerboseLevel.VERBOSE, "FocusedItem: Item {0} currently has focus", focusItem);
				return focusItem;
			}
		}

		/// <summary>
		/// Gets the strings for all the labels associated with each item in the ListView control.
		/// </summary>
		public ArrayList ItemLabels
		{
			get
			{
				ArrayList items = new ArrayList();
				try
				{
					int length = this.Count;
					for(int i=0; i < length; i++)
					{
						String windowName = null; 
						StringBuilder txtValue = new StringBuilder(maximumTextLength);
						if(GetItemStringByIndex(windowName, (uint)i, txtValue, maximumTextLength,true))
						{
							items.Add(txtValue.ToString());
						}
						else
						{
							// An empty string keeps the positions in this list aligned with item
							// indices when a read fails.
							items.Add("");
						}
					}
				}
				catch(DatkException e)
				{
					throw new DatkException("ListView.ItemLabels (get):IDS_ERROR_GENERIC_INNEREXCEPTION", e);
				}

				return items;
			}
		}
		
		/// <summary>
		/// Gets the strings for all the items in the ListView control.
		/// </summary>
		public ArrayList Items
		{
			get
			{
				ArrayList items = new ArrayList();
				try
				{
					int length = Count;
					for(int i=0; i < length; i++)
					{
						String windowName = null; 
						StringBuilder txtValue = new StringBuilder(maximumTextLength);
						// Unlike ItemLabels, items that fail to read are skipped here, so
						// positions can drift from item indices.
						if(GetItemStringByIndex(windowName, (uint)i, txtValue, maximumTextLength,false))
						{
							items.Add(txtValue.ToString());
						}
					}
				}
				catch(DatkException e)
				{
					throw new DatkException("ListView.Items (get):IDS_ERROR_GENERIC_INNEREXCEPTION", e);
				}

				return items;
			}
		}

		/// <summary>
		/// Gets the number of fully visible list view items in each logical page (i.e. screenful) of list view items
		/// </summary>
		public int ItemsPerPage
		{
			get
			{
				int itemsPerPage = Win32.SendMessage(Hwnd, (int) VirtualListViewMessages.VLVM_GETPAGEITEMCOUNT, 0 ,0);

				GlobalLogger.AddComment (GlobalLogger.VerboseLevel.VERBOSE, "ItemsPerPage: {0} items per page", itemsPerPage);

				return itemsPerPage;
			}
		}

		/// <summary>
		/// Gets a value indicating if label editing is enabled in the ListView control.
		/// </summary>
		public bool LabelEdit
		{
			get
			{
				// Always false, because label editing is not supported for this control.
				return false;
			}
		}

		/// <summary>
		/// Gets the array of indices of every selected item in the ListView control.
		/// </summary>
		public ArrayList SelectedIndices
		{
			get
			{
				ArrayList selectedItemArr = new ArrayList();
				try
				{
					// There is at most one selection: the focused item, if there is one.
					int index = this.FocusedItem;
					if (index >= 0)
					{
							selectedItemArr.Add(index);
					}
				}
				catch(DatkException e)
				{
					throw new DatkException("ListView.SelectedIndices (get):IDS_ERROR_GENERIC_INNEREXCEPTION", e);
				}
				return selectedItemArr;
			}
		}

		/// <summary>
		/// Gets the labels of every selected item in the ListView control.
		/// </summary>
		public ArrayList SelectedItems
		{
			get
			{
				ArrayList selectedItemArr = new ArrayList();
				try
				{
					String windowName = null; 
					// The native helper's current index is used here, not FocusedItem.
					int index = GetCurrentVirtualListViewIndex(windowName);

					StringBuilder txtValue = new StringBuilder(maximumTextLength);
					if (GetItemStringByIndex(windowName, (uint)index, txtValue, maximumTextLength, false))
					{
						// This adds the StringBuilder itself, not a string.
						selectedItemArr.Add(txtValue);
					}
				}
				catch(DatkException de)
				{
					throw new DatkException("ListView.SelectedItems (get): IDS_ERROR_GENERIC_INNEREXCEPTION", de);
				}
				return selectedItemArr;
			}
		}

		/// <summary>
		/// Returns the index associated with an item matching a string and the specified label type.
		/// </summary>
		/// <param name="text">String to be found.</param>
		/// <param name="match">Determines whether an exact match is used, or whether the string can contain extra characters.</param>
		/// <param name="labelType">Determines whether a label is to be found, or an item.</param>
		public int FindItemByString(string text, MatchType match, LabelType labelType)
		{
			bool label = false;
			// This log line runs before label is set, so it always shows false.
			GlobalLogger.AddComment (GlobalLogger.VerboseLevel.VERBOSE, "FindItemIndexByString({0}, {1}, {2}): Calling FindItemByString with Hwnd {3}", text, match, label, this.Parent.Hwnd);
			if (labelType == LabelType.UseLabel)
				label = true;

			// The search runs on the parent window's handle, not on this control's Hwnd.
			return FindItemByString(this.Parent.Hwnd, text, (int)match, label);  
		}

		/// <summary>
		/// Gets the zero-based index of the supplied string item in the virtual ListView control, within a particular column if required.
		/// </summary>
		/// <param name="text">Text to find in the ListView control.</param>
		/// <param name="match">A MatchType enumerator that determines whether an exact match is used, or whether the string can contain extra characters.</param>
		public int FindItemIndexByString(string text, MatchType match)
		{
			GlobalLogger.AddComment (GlobalLogger.VerboseLevel.VERBOSE, "FindItemIndexByString({0}, {1}): Calling FindItemByString with label = false", text, match);
			return this.FindItemByString(text, match, LabelType.NoLabel);
		}

		/// <summary>
		/// Gets a value indicating whether an item is selected (non-zero), within the ListView control.
		/// </summary>
		/// <param name="index">The zero-based index of the item in the ListView control.</param>
		/// <returns>Indicates whether the specified item is selected</returns>
		public bool GetItemSelected(int index)
		{
			// Selection is treated as the same thing as focus.
			return (index == FocusedItem);
        }
		/// <summary>
		/// Selects the item and actions on it
		/// </summary>
		/// <param name="text">Text to find in the ListView control.</param>
		/// <param name="match">A MatchType enumerator that determines whether an exact match is used, or whether the string can contain extra characters.</param>
		/// <returns>The index of the selected item</returns>
		public int PressItemByString(string text, VirtualListView.MatchType match)
		{
			string funcName = String.Format("PressItemByString({0}, {1}): ", text, match);
			GlobalLogger.AddComment (GlobalLogger.VerboseLevel.VERBOSE, funcName + "Setting selected item");

			int index = SetItemSelected(text, match);

			GlobalLogger.AddComment (GlobalLogger.VerboseLevel.VERBOSE, funcName + "Index set to {0}, now actioning on this item", index);

			// Enter acts on the item that SetItemSelected has just focused. A failed selection
			// throws first, so Enter is never pressed in that case.
			KeyPad.Press(KeyPad.Key.Enter);

			return index;
		}
		/// <summary>
		/// Selects an item based on the contents of the Label property. 
		/// </summary>
		/// <param name="text">Text to find in the ListView control.</param>
		/// <param name="match">A MatchType enumerator that determines whether an exact match is used, or whether the string can contain extra characters.</param>
		public int SetItemLabelSelected(string text, VirtualListView.MatchType match)
		{
			string funcName = String.Format("SetItemLabelSelected({0}, {1}): ", text, match);
			GlobalLogger.AddComment (GlobalLogger.VerboseLevel.VERBOSE, funcName + "Calling FindItemByString with label = true");
			int itemIndex =  this.FindItemByString(text, match, LabelType.UseLabel);
			GlobalLogger.AddComment (GlobalLogger.VerboseLevel.VERBOSE, funcName + "Index of item found is " + itemIndex);
			// -1 from the native search means no item matched.
			if (itemIndex == -1)
				throw new DatkException(String.Format("SetItemLabelSelected(\"{0}\", {1}):", text, match.ToString()) + 
					"String name not found in Virtual ListView.");

			GlobalLogger.AddComment (GlobalLogger.VerboseLevel.VERBOSE, funcName + "Setting selected item to index " + itemIndex);
			SetItemSelected(itemIndex);
			return itemIndex;
		}

		/// <summary>
		/// Finds an item and ensures that it will be selected if a key is pressed. 
		/// </summary>
		/// <param name="text">Text to find in the ListView control.</param>
		/// <param name="match">A MatchType enumerator that determines whether an exact match is used, or whether the string can contain extra characters.</param>
		public int SetItemSelected(string text, VirtualListView.MatchType match)
		{
			string funcName = String.Format("SetItemSelected({0}, {1}): ", text, match);
			GlobalLogger.AddComment (GlobalLogger.VerboseLevel.VERBOSE, funcName + "Calling FindItemByString with label = false");
			int itemIndex =  this.FindItemByString(text, match, LabelType.NoLabel);
			GlobalLogger.AddComment (GlobalLogger.VerboseLevel.VERBOSE, funcName + "Index of item found is " + itemIndex);
			if (itemIndex == -1)
				throw new DatkException(String.Format("SetItemSelected(\"{0}\", {1}):", text, match.ToString()) + 
					"String name not found in Virtual ListView.");

			GlobalLogger.AddComment (GlobalLogger.VerboseLevel.VERBOSE, funcName + "Setting selected item to index " + itemIndex);
			SetItemSelected(itemIndex);
			return itemIndex;
		}

		/// <summary>
		/// Sets or clears the selection at the specified index within the ListView control.
		/// </summary>
		/// <param name="index">The index of the item in the ListView control that will have its selection state set.</param>
		public void SetItemSelected(int index)
		{
			int navigations;
			int newIndex = index;
			KeyNavDirection direction;
			string funcName = String.Format("SetItemSelected({0}): ", index);

			// Are we in a grid list view?
			bool gridView = (ColumnsPerPage > 1);

			GlobalLogger.AddComment (GlobalLogger.VerboseLevel.VERBOSE, funcName + "gridView = {0}", gridView);

			// A value of 1 means the list shows a page-down item, which takes one slot on each
			// page.
			bool pagedownitem = (PageDownItemDesired == 1);
			GlobalLogger.AddComment (GlobalLogger.VerboseLevel.VERBOSE, funcName + "pagedownitem = {0}", pagedownitem);

			int pd = 0;
			if(pagedownitem)
			{
				pd = 1;
			}

			try
			{
				CheckIndexOutOfBounds(index);
			}
			catch(DatkException de)
			{
				throw new DatkException(String.Format("ListView.SetItemSelected({0}):IDS_ERROR_GENERIC_INNEREXCEPTION", index), de);
			}

			GlobalLogger.AddComment (GlobalLogger.VerboseLevel.VERBOSE, funcName + "Getting item with current focus");
			int currIndex = this.FocusedItem;
			GlobalLogger.AddComment (GlobalLogger.VerboseLevel.VERBOSE, funcName + "Found focused item with index " + currIndex);

			// Returns early so that no key is pressed when the target already has focus.
			if(newIndex == currIndex)
			{
				GlobalLogger.AddComment (GlobalLogger.VerboseLevel.VERBOSE, funcName + "Indicated index already has focus");
				return; // The item is already selected.
			}

			// A focus index of -1 is treated as the "More..." entry. Pressing Enter on it loads
			// further items, and then focus is read again.
			if (currIndex == -1)
			{
				GlobalLogger.AddComment (GlobalLogger.VerboseLevel.VERBOSE, funcName + "Current selected item is \"More...\", action on this and check again");
				KeyPad.Press(KeyPad.Key.Enter);

				currIndex = this.FocusedItem;
				GlobalLogger.AddComment (GlobalLogger.VerboseLevel.VERBOSE, funcName + "Found focused item with index " + currIndex);
			}

			// if we are in a paging list, set the current focus to the page of the requested item

			// if the item is beyond the right edge of our virtual window
			// or the style is set to perform paging through the list (style bit 0x1)
			// then compute the offset from the current page
			if((this.WindowStyle & pagingStyle) == pagingStyle || (newIndex >= this.ItemsPerPage && this.ItemsPerPage > 0))
			{
				GlobalLogger.AddComment (GlobalLogger.VerboseLevel.VERBOSE, funcName + "We are in a paging list view (items on multiple pages)");

				// Page numbers are one-based and counted over ItemsPerPage minus one slot when the
				// list reserves an item for paging. Example: ItemsPerPage 9 with a page-down item
				// gives 8 real items per page, so index 7 is on page 1 and index 8 on page 2. If
				// ItemsPerPage equals pd this divides by zero.
				int currentPage = (( currIndex + 1) / ( this.ItemsPerPage - pd));

				// is there remainder ? if so need to add one
				if (((currIndex + 1) % (this.ItemsPerPage - pd)) > 0)
				{
					currentPage++;
				}

				// Uses the same ceiling division as the current page so that the two page numbers
				// can be compared directly.
				int targetPage = (( newIndex + 1) / ( this.ItemsPerPage - pd));

				// is there remainder ? if so need to add one
				if (((newIndex + 1) % (this.ItemsPerPage - pd)) > 0)
				{
					targetPage++;
				}

				GlobalLogger.AddComment (GlobalLogger.VerboseLevel.VERBOSE, funcName + "Currently on page {0} and need to be on page {1}", currentPage, targetPage);

				if (targetPage > currentPage)
				{
					// Move focus down a page
					for(int i = 0; i < targetPage - currentPage; i++)
					{
						// Press the Page down option
						if (pagedownitem)
						{
							GlobalLogger.AddComment (GlobalLogger.VerboseLevel.VERBOSE, funcName + "Pressing the page down item to get to the next page");
							// When the list has a page-down item, its number key is pressed
							// instead of the soft key. The key is ItemsPerPage modulo 10, so 9
							// items per page presses key 9 and 10 items press key 0.
							KeyPad.Press(ItemsPerPage % 10);
						}
						else
						{
							GlobalLogger.AddComment (GlobalLogger.VerboseLevel.VERBOSE, funcName + "Pressing the left softkey to get to the next page");
							// Without a page-down item, the left soft key is what moves to the
							// next page.
							Softkeys.PressLeft();
						}
					}

					// Focus moves when the page changes, so the row and column maths below has to
					// start from the item that now has focus.
					currIndex = this.FocusedItem;
				}

				else if (targetPage < currentPage)
				{
					// move focus up a page
					for(int i = 0; i < currentPage - targetPage; i++)
					{
						// press the back button
						GlobalLogger.AddComment (GlobalLogger.VerboseLevel.VERBOSE, funcName + "Pressing the Back button to get to previous page");
						// Going back a page uses the Back key, one press per page, whichever
						// paging style is in use.
						KeyPad.Press(KeyPad.Key.Back);
					}

					currIndex = this.FocusedItem;
				}
				GlobalLogger.AddComment (GlobalLogger.VerboseLevel.VERBOSE, funcName + "Found focused item with index " + currIndex);
			}
			
			if (gridView)
			{
				// We just need to move across on the current row
				GlobalLogger.AddComment (GlobalLogger.VerboseLevel.VERBOSE, funcName + "Goal index {0}, current index {1}", newIndex, currIndex);

				// Columns come from the flat index. Example: with 3 columns, index 7 is in column
				// 1.
				int newColumn = newIndex % this.ColumnsPerPage;
				int oldColumn = currIndex % this.ColumnsPerPage;
				navigations = newColumn - oldColumn;

				GlobalLogger.AddComment (GlobalLogger.VerboseLevel.VERBOSE, funcName + "Moving {0} spaces from column {1} to column {2}", navigations, oldColumn, newColumn);

				direction = KeyNavDirection.RIGHT;
				if (newColumn < oldColumn)
				{
					direction = KeyNavDirection.LEFT;
					navigations = -navigations;
				}

				for(int i = 0; i < navigations; i++)
				{
					GlobalLogger.AddComment (GlobalLogger.VerboseLevel.VERBOSE, funcName + "Navigating " + direction);
					KeyboardNavHelper.Navigator.NavigateOne(direction);
				}
			}

			GlobalLogger.AddComment (GlobalLogger.VerboseLevel.VERBOSE, funcName + "Goal index {0}, current index {1}", newIndex, currIndex);

			int newRow = newIndex;
			int oldRow = currIndex;
			if (this.ItemsPerPage > 0)
			{
				// The row is counted within its page, because focus is already on the target's
				// page; a page holds ItemsPerPage minus the page-down slot. Example: ItemsPerPage 9
				// and 3 columns put index 16 on row 2 of its page.
				newRow = (newIndex % (this.ItemsPerPage - pd)) / this.ColumnsPerPage;
				oldRow = (currIndex % (this.ItemsPerPage - pd)) / this.ColumnsPerPage;
			}

			// We will now need to move up or down as appropriate from the current location.
			navigations = newRow - oldRow;

			GlobalLogger.AddComment (GlobalLogger.VerboseLevel.VERBOSE, funcName + "Moving {0} spaces from row {1} to row {2}", navigations, oldRow, newRow);

			direction = KeyNavDirection.DOWN;
			if (newRow < oldRow)
			{
				direction = KeyNavDirection.UP;
				navigations = -navigations;
			}

			for(int i = 0; i < navigations; i++)
			{
				GlobalLogger.AddComment (GlobalLogger.VerboseLevel.VERBOSE, funcName + "Navigating " + direction);
				KeyboardNavHelper.Navigator.NavigateOne(direction);

				// check if the item has been focused before the end of navigation - this speeds up the 
				// navigation considerably
				if (this.FocusedItem == index)
					break;
			}
			GlobalLogger.AddComment (GlobalLogger.VerboseLevel.VERBOSE, funcName + "Selection complete - focused item has index " + this.FocusedItem);

			// The final check is the only proof of success, because key navigation can fall short
			// without raising an error.
			if (this.FocusedItem != index)
			{
				throw new DatkException(String.Format("ListView.SetItemSelected({0}):Could not select the specified item.", index));
			}
		}

		/// <summary>
		///  Returns a <see cref="System::String"/> that represents the current <see cref="System::Object"/>.
		/// </summary>
		/// <returns>A <see cref="System::String"/> that represents the current <see cref="System::Object"/>.</returns>
		/// <remarks>This will return a description of the control, its properties and
		/// various other statistics about the control.</remarks>
		public override string ToString() 
		{
			string items = "";
			ArrayList arrList = Items;
			for(int i=0; i<arrList.Count; i++ )
			{
				items = items + "[" + i + "] : ";
				string val = ((string)(arrList[i])).ToString();
				items = items + val + "\n";
			}
			if(FocusedItem >= 0 && this.SelectedItems.Count > 0)
			{
				// SelectedItems is read again here. Its first element comes from the native
				// current index, which may differ from FocusedItem, and is missing when that
				// lookup fails.
				return items + "Count = " + Count + "\n" + "FocusedItem = " + 
					this.SelectedItems[0] + "\n" + base.ToString();
			}
			else
			{
				return items + "Count = " + Count + "\n" + "FocusedItem = none\n" + base.ToString();
			}
		}

		// Private Methods
		private void CheckIndexOutOfBounds(int index)
		{
			// Count is read again on each call, so the valid range follows items loaded on demand.
			if(index < 0 || index >= Count)
				throw new ArgumentOutOfRangeException("ListView.CheckIndexOutOfBounds(" + index + "), IDS_ERROR_GENERIC_OUT_OF_RANGE 0 - " + (Count-1));
		}

		internal static bool StringMatch(string s1, string s2, bool exactString, bool ignoreCase)
		{
			if(exactString)
			{
				return (string.Compare(s1, s2, ignoreCase) == 0);
			}
			else
			{
				if(ignoreCase)
				{
					s1 = s1.ToLower();
					s2 = s2.ToLower();
				}

				// Substring mode checks whether s2 appears anywhere in s1, so an empty s2 always
				// matches.
				return (s1.IndexOf(s2) >= 0);
			}
		}
	}
}
