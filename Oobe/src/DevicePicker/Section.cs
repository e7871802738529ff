using System.Collections.Generic;

namespace DevicePicker
{
	/// <summary>
	/// Section.
	/// </summary>
	public class Section
	{
		/// <summary>
		/// Gets or sets the title.
		/// </summary>
		/// <value>The title.</value>
		public string Title {
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the items.
		/// </summary>
		/// <value>The items.</value>
		public List<PickerDeviceModel> Items {
			// Starts as an empty list, so a new section has no items but is never null unless
			// assigned null.
			get;
			set;
		} = new List<PickerDeviceModel>();
	}
}
