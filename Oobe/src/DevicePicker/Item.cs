namespace DevicePicker
{
	/// <summary>
	/// Item.
	/// </summary>
	public class Item
	{
		/// <summary>
		/// Gets or sets the description.
		/// </summary>
		/// <value>The description.</value>
		public string Description {
			// May be null, because no default is set and nothing checks it.
			get;
			set;
		}
	}
}
