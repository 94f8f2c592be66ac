using System;
using System.Collections;
using Microsoft.MobileDevices.Utils;
using Microsoft.WindowsCE.Datk;

namespace Microsoft.MobileDevices.MobilityToolKit
{
	/// <summary>
	/// Utility class used by various DATK verifications, particularly verifications that are not control-specific.
	/// </summary>
	public class VerificationHelpers
	{
		private VerificationHelpers ()
		{
			// This is a utility class - not to be instantiated
		}

		/// <summary>
		/// This method verifies that the Text Strings of all the MenuItems in the ContextMenu are
		/// the same as the corresponding Strings in the string array, ignoring the Separator MenuItems if any (separators
		/// are therefore not passed in the string array), and in the same order.
		/// </summary>
		/// <param name="menu">The ContextMenu control for which the verification is being done.</param>
		/// <param name="menuItemsIdns">The array of Id and Text string pairs that are compared to the MenuItems in the menu.</param>
		/// <returns>Boolean flag True if contents of the ContextMenu match those of the array.</returns>
		public static bool VerifyMenuItemsOrderWithoutSeparator(ContextMenu menu, IdnString[] menuItemsIdns)
		{
			// First list all available menu items in an array list
			ArrayList tempMenuItemsList = new ArrayList();
			bool match = true;

			for(int i = 0; i < menu.MenuItems.Count; i++)
			{
				if(! ((MenuItem)menu.MenuItems[i]).Separator)
				{
					tempMenuItemsList.Add(((MenuItem)menu.MenuItems[i]).Text);
				}
			}

			// Separators were dropped above, so expected has to be the same length as the
			// non-separator items.
			if(tempMenuItemsList.Count != menuItemsIdns.Length)
			{
				match = false;
			}

			if(match)
			{
				// Now compare the items one by one, only if the count is not mismatched
				int j = 0;              
				// The loop stops at the first mismatch, and j only moves forward on a match.
				while((j < tempMenuItemsList.Count) && (match != false))
				{
					if(!((string)tempMenuItemsList[j]).Equals(menuItemsIdns[j].ToString()))
					{
						match = false;
					}
					else
					{
						j++;
					}
				}            
			}

			return match;
		}

		/// <summary>
		/// This method verifies that the Text Strings of all the MenuItems in the ContextMenu are
		/// the same as the corresponding Strings in the string array, and in the same order.
		/// </summary>
		/// <param name="menu">The ContextMenu control for which the verification is being done.</param>
		/// <param name="menuItemsIdns">The array of Id and Text string pairs that are compared to the MenuItems in the menu.</param>
		/// <returns>Boolean flag True if contents of the ContextMenu match those of the array.</returns>
		public static bool VerifyMenuItemsOrderWithSeparator(ContextMenu menu, IdnString[] menuItemsIdns)
		{
			bool match = true;

			// Separators are included here, so the lengths must match exactly.
			if(menu.MenuItems.Count != menuItemsIdns.Length)
			{
				match = false;
			}

			if(match)
			{
				int j = 0;              
				while((j < menu.MenuItems.Count) && (match != false))
				{
					MenuItem currentMenuItem = (MenuItem)menu.MenuItems[j];
					// Menu items with null Text count as separators here. They must line up with
					// null entries in the expected array.
					if(currentMenuItem.Text == null)
					{
						if(menuItemsIdns[j] != null)
						{
							// A separator is found where a text item was expected
							match = false;
						}
						else
						{
							j++;
						}
					}
					else if(menuItemsIdns[j] == null || !currentMenuItem.Text.Equals(menuItemsIdns[j].ToString()))
					{
						match = false;
					}
					else
					{
						j++;
					}
				}            
			}

			return match;
		}
	}
}
