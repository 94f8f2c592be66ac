using System;
using System.Drawing;
using Microsoft.WindowsCE.Logging;
using Microsoft.WindowsCE.Datk;


namespace Microsoft.MobileDevices.MobilityToolKit.PocketPC
{
	/// <summary>
	///  This class is a convenient way to locate controls inside a list view (this includes embedded controls or non-embedded controls, such as menus).
	///  A WindowFinderInListView object contains a certain information that defines the list view where a control will be searched and the control itself.
	///  After it is created, the object may be used with any list view of the same type - it is not necessary to create one specific object for each specific list view.
	///  Example: The method TabControl.FindControlCloseButton in a TabControl control library returns a WindowFinderInListView object that can be used to find
	///  a close button which is a part of every list view item. In this particular case, the list view to be passed to FindControl will be the one that is currently
	///  active. FindControlButtonClose locates the active item of a TabControl and then searches for the close button within it.
	/// </summary>
	public class WindowFinderInListView
	{
		public enum Position
		{
			Left = 0,
			Right,
			NearRight,
			Full,
		};

		private int listViewItemIndex;
		private int controlID;
		private string className;
		private IdnString text;
		private Position controlPosition;

		/// <summary>
		/// Every public constructor goes through here, so the list view finder is always set up.
		/// </summary>
		private WindowFinderInListView(string className, int index, IdnString listViewItemText, Position controlPosition)
		{
			this.ClassName = className;
			this.Index = index;
			this.Text = listViewItemText;
			this.ControlPosition = controlPosition;

			this.InitializeFinders();
		}


		/// <summary>
		/// Basic WindowFinderInListView constructor.
		/// </summary>
		public WindowFinderInListView() : this(null, InvalidIndexValue, null, Position.Full)
		{
		}

		/// <summary>
		/// Creates a WindowFinderInListView that allows to find a control that is contained within a list view item. In this constructor, no optional parameters are provided:
		/// the item is fully clicked and the first control of the specified class in the list view is returned (see FindControl).
		/// </summary>
		/// <param name="className">The class of the control to be found.</param>
		/// <param name="listViewItemText">The label of the the containing list view item.</param>
		public WindowFinderInListView(string className, IdnString listViewItemText) 
			: this(className, InvalidIndexValue, listViewItemText, Position.Full)
		{
		}

		/// <summary>
		/// Creates a WindowFinderInListView that allows to find a control that is contained within a list view item. In this constructor, the item is located by its label.
		/// </summary>
		/// <param name="className">The class of the control to be found.</param>
		/// <param name="listViewItemText">The label of the the containing list view item.</param>
		/// <param name="controlPosition">The position of the control in the parent list view item: Left, Right, NearRight or Full.</param>
		public WindowFinderInListView(string className, IdnString listViewItemText, Position controlPosition) 
			: this(className, InvalidIndexValue, listViewItemText, controlPosition)
		{
		}

		/// <summary>
		/// Creates a WindowFinderInListView that allows to find a control that is contained within a list view item. In this constructor, the item is directly specified by a given list view item index.
		/// </summary>
		/// <param name="className">The class of the control to be found.</param>
		/// <param name="index">The index of the containing list view item.</param>
		/// <param name="controlPosition">The position of the control in the parent list view item: Left, Right, NearRight or Full.</param>
		public WindowFinderInListView(string className, int index, Position controlPosition)
			: this(className, index, null, controlPosition)
		{
		}

		/// <summary>
		/// Creates a WindowFinderInListView that allows to find a control that is contained within a list view item. In this constructor, the item is directly specified by a given list view item index.
		/// </summary>
		/// <param name="className">The class of the control to be found.</param>
		/// <param name="index">The index of the containing list view item.</param>
		public WindowFinderInListView(string className, int index)
			: this(className, index, null, Position.Full)
		{
		}

		/// <summary>
		/// Finds a control within a list view with the given class.
		/// </summary>
		/// <returns>The matching control if there are results, otherwise an exception will be thrown.</returns>
		public Control FindControl()
		{
			this.BringUpControl();
			// A new finder is made on every call, and it matches by class name only.
			this.controlFinder = new WindowFinder();
			this.controlFinder.ClassName = this.ClassName;
			return controlFinder.FindControl();
		}

		/// <summary>
		/// Gets the list view object that encapsulates the list view that owns the control to be found. If the current instance of WindowFinderInListView object type is
		/// not associated with any list view, this property will be null.
		/// </summary>
		public ListView ListView
		{
			get
			{
				// The cached list view is found again whenever it no longer matches the class
				// finder.
				if ( this.listView == null || !(this.listViewFinder.Matches(this.listView)) )
				{
					this.listView = new ListView(this.listViewFinder.FindControl());
				}

				return this.listView;
			}
		}

		/// <summary>
		/// Gets or sets the position within a list view item where the mouse should be clicked in order to bring up the control, if the control is embedded
		/// within a list view item but it is not displayed when the list item is selected, but it appears when the item is clicked (i.e. an embedded close button
		/// in a TabControl item).
		/// </summary>
		public Position ControlPosition
		{
			get
			{
				return this.controlPosition;
			}
			set
			{
				this.controlPosition = value;
			}
		}

		/// <summary>
		/// Gets or sets a label in string format that will be used to identify the list view item that directly contains the control to be searched.
		/// If both Index and Text properties are set, the index will be ignored.
		/// </summary>
		public IdnString Text
		{
			get
			{
				return this.text;
			}
			set
			{
				this.text = value;
			}
		}

		/// <summary>
		/// Gets or sets the index of the list view item that directly contains the control to be searched.
		/// If both Index and Text properties are set, the index will be ignored.
		/// </summary>
		public int Index
		{
			get
			{
				return this.listViewItemIndex;
			}
			set
			{
				this.listViewItemIndex = value;
			}
		}

		/// <summary>
		/// Gets or sets the class of the control to be found.
		/// </summary>
		public string ClassName
		{
			get
			{
				return this.className;
			}
			set
			{
				this.className = value;
			}
		}

		/// <summary>
		/// Gets or sets the control ID of the control to be found. Used only for menus that do not offer a unique customized class name based on control ID (i.e. "MN_RECORD").
		/// </summary>
		public int ControlID
		{
			get
			{
				return this.controlID;
			}
			set
			{
				this.controlID = value;
			}
		}

		//
		// Private utility methods
		//
		private void BringUpControl()
		{
			int itemIndex;

			if ( null == this.Text )
			{
				itemIndex = this.Index;
				if ( InvalidIndexValue == itemIndex )
				{
					throw new ArgumentException("When the Text property is null, a valid Index value (between 0 and ListView.Count - 1) must be provided.");
				}
			}
			else
			{
				// Text takes priority, so Index is ignored whenever Text is set.
				itemIndex = this.ListView.FindString((string)this.Text);
				// FindString reports no match as -1, the same value used for an unset index.
				if ( InvalidIndexValue == itemIndex )
				{
					throw new ArgumentException("Could not find the index corresponding to Text value '" + (string)this.Text + "'");
				}
			}

			this.ClickListViewItem(itemIndex, this.controlPosition);
		}

		private void ClickListViewItem(int index, Position position)
		{	
			if ( Position.Full == position )
			{
				this.ListView.GetItem(index).Click();
			}
			else
			{
				// Ensure visible and get bounds
				this.ListView.GetItem(index).EnsureVisible();
				int x;
				Rectangle bounds = this.ListView.GetItem(index).Bounds;

				// Accept checked mark input area
				double badZone;
				if (position == Position.NearRight)
				{
					// The click is kept inside the item by a margin of its width. Example: a 200
					// pixel wide item gives a 10 pixel margin for NearRight and 6 pixels
					// otherwise.
					badZone = bounds.Width * NearRightMouseClickBadZonePercentage;
				}
				else
				{
					badZone = bounds.Width * ExtremeRightMouseClickBadZonePercentage;
				}

				// Find path to target
				switch(position)
				{
					case Position.Left:
						x = bounds.X + (int)badZone;
						break;
					case Position.Right:
					case Position.NearRight:
						// Right and NearRight click the same distance in from the right edge of
						// the item.
						x = bounds.X + bounds.Width - (int)badZone;
						break;
					// Full is handled above, so only values outside the enum end up here.
					default:
						throw new ArgumentException("Argument must be of type Position");
				}
      
				// The click goes one pixel above the bottom edge of the bounds, in screen
				// coordinates.
				Mouse.Click(x, bounds.Y + bounds.Height - 1, Mouse.CoordinateSystem.Screen);
			}
		}

		private void InitializeFinders()
		{
			this.listViewFinder = new WindowFinder();
			this.listViewFinder.ClassName = ClassNames.ListView;
		}

		//
		// Private members
		//
		const int InvalidIndexValue = -1;
		private const double NearRightMouseClickBadZonePercentage = 0.05;
		private const double ExtremeRightMouseClickBadZonePercentage = 0.03;

		private ListView listView;

		private WindowFinder listViewFinder;
		private WindowFinder controlFinder;
	}
}
