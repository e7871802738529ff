using System;
namespace Gotham_Common
{
	/// <summary>
	/// Bool event arguments.
	/// </summary>
	public class BoolEventArgs : EventArgs
	{
		/// <summary>
		/// Gets the value.
		/// </summary>
		/// <value>The value.</value>
		public bool Value
		{
			get;
			private set;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="BoolEventArgs"/> class.
		/// </summary>
		/// <param name="value">If set to <c>true</c> value.</param>
		public BoolEventArgs(bool value)
		{
			// Fixed at construction.
			Value = value;
		}
	}

	/// <summary>
	/// String event arguments.
	/// </summary>
	public class StringEventArgs : EventArgs
	{
		/// <summary>
		/// Gets the value.
		/// </summary>
		/// <value>The value.</value>
		public string Value
		{
			get;
			private set;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="StringEventArgs"/> class.
		/// </summary>
		/// <param name="value">The string value.</param>
		public StringEventArgs(string value)
		{
			// Fixed at construction. May be null, because nothing here checks it.
			Value = value;
		}
	}
}
