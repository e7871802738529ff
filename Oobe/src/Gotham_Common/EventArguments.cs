using System;
using AppKit;
using System.Collections.Generic;
using Gotham_CustomControls;
using IXVEVO.ExtensionViewModels.CommonUi;

namespace Gotham_Common
{
	// This file provides the specific Parameters objects that are passed in
	// the AppCommandArgs and SubViewCommandArgs classes, as part of sending
	// various commands with the objects to distribute them.

	/// <summary>
	/// Arguments passed when a toolbar command is performed: the toolbar
	/// items, the title and an optional name.
	/// </summary>
	public class ToolbarArguments
	{
		/// <summary>
		/// The toolbar items.
		/// </summary>
		public List<ToolbarItem> Items;

		/// <summary>
		/// Gets the title.
		/// </summary>
		/// <value>The title.</value>
		public string Title
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the name shown next to the title.
		/// </summary>
		/// <value>The name.</value>
		public string HpcName
		{
			get;
			private set;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ToolbarArguments"/> class.
		/// </summary>
		/// <param name="items">Toolbar items.</param>
		/// <param name="title">Title.</param>
		/// <param name="hpcName">Name.</param>
		public ToolbarArguments(List<ToolbarItem> items, string title, string hpcName = "")
		{
			// hpcName defaults to an empty string rather than null.
			Title = title;
			// The list is stored as given, not copied, and Items is a writable field, so later
			// changes to the caller's list show up here.
			Items = items;
			HpcName = hpcName;
		}
	}

	/// <summary>
	/// Navigation control arguments. These are passed to the subView's 
	/// Navigation View Controller and include the state of the back, forward,
	/// and main setting buttons as well as the enabled property of the items.
	/// </summary>
	public class NavControlArguments
    {
		/// <summary>
		/// Each flag is set on its own, and the fields stay writable after construction.
		/// </summary>
		public NavControlArguments(
					   bool enabled,
					   bool back,
					   bool forward)
		{
			Enabled = enabled;
			Back = back;
			Forward = forward;
		}

		/// <summary>
		/// Set this to the Settings button.
		/// </summary>
		public bool Enabled;

		/// <summary>
		/// Set this to the Back button. Defaults to Enabled, but can be turned off
		/// on its own.
		/// </summary>
		public bool Back;

		/// <summary>
		/// Set this to the Forward button.
		/// </summary>
		public bool Forward;
    }



	/// <summary>
	/// Arguments needed to create a new alert to be presented. The alert is a 
	/// modal window that has a title, description, icon, and 
	/// <see cref="Gotham_CustomControls.AlertButton"/> s of different styles to 
	/// be selected.
	/// </summary>
	public class AlertArguments
    {
		/// <summary>
		/// Gets the style of alert.
		/// </summary>
		/// <value>The style.</value>
		public AlertStyle Style;

		/// <summary>
		/// Gets the alert title.
		/// </summary>
		/// <value>The title.</value>
		public string Title;

		/// <summary>
		/// Gets the alert description text.
		/// </summary>
		/// <value>The text.</value>
		public string Text;

		/// <summary>
		/// Gets the list of alert buttons being presented. Each alert button has
		/// a title and a style and a value, where the value is the return of the
		/// alert - the method has an int return of the value. Typically values
		/// are cast from an enum to help document which is which.
		/// </summary>
		/// <value>The buttons.</value>
		public List<AlertButton> Buttons = new List<AlertButton>();

		/// <summary>
		/// Gets the icon to use for the alert.
		/// </summary>
		/// <value>The icon.</value>
		public NSImage Icon;

		/// <summary>
		/// Gets whether an alert result should be sent to the main window.
		/// <para>
        /// Typically alert are modal, and the result value is just 
		/// returned. Sometimes this would need to be part of the subView or 
		/// main window. When that's the case, set this property, and the 
		/// result will be sent to the MainWindow.
		/// </para>
		/// </summary>
		/// <value><c>true</c> if send result to main window; otherwise, <c>false</c>.</value>
		public bool SendResultToMainWindow;

		/// <summary>
		/// Gets an optional arg. That arg is returned unaltered in the 
		/// <see cref="AlertResultCommandArgs"/> that come as the result of the
		/// alert, if set to SendResultToMainWindow. It may also be used without
		/// that being set. It provides context for the displayed alert - for
		/// example, if an alert is sent after performing a task in a list, the
		/// item index may be optionally included so that the response can know
		/// which list item to mark as affected. As an optional arg, there are
		/// many other reasons to use it.
		/// </summary>
		/// <value>The optional argument.</value>
		public Object OptionalArg;

		/// <summary>
		/// Gets the web view.
		/// <para>WKWebView for the alert</para>
		/// </summary>
		/// <value>The web.</value>
		public AlertWebView WebView;

		/// <summary>
		/// Initializes a new instance of the <see cref="AlertArguments"/> class.
		/// </summary>
		/// <param name="style">Preset style for the window used for the alert.</param>
		/// <param name="title">Title of the alert.</param>
		/// <param name="text">Message for the alert.</param>
		/// <param name="icon">Custom icon to change the alert icon.</param>
		public AlertArguments(AlertStyle style, string title, string text, NSImage icon = null)
		{
			Style = style;
			Title = title;
			Text = text;
            Icon = icon;
			// Routing to the main window and the optional arg start off. Callers set them after
			// construction; Buttons starts as an empty list.
			SendResultToMainWindow = false;
			OptionalArg = null;
        }

		/// <summary>
		/// Adds an alert button to the <see cref="Gotham_Common.AlertArguments"/>.
		/// </summary>
		/// <param name="style">Style of the alert button to use.</param>
		/// <param name="title">Title of the alert button.</param>
		/// <param name="id">Value of the alert button to use for the alert result.</param>
		public void AddButton(AlertButtonStyle style, string title, int id, 
		                      bool enable = true, bool shouldDismiss = true,
		                      Action<CustomAlertViewController> clickAction = null) 
        {
            
			// A button that does not dismiss would do nothing when clicked without an action. The
			// button title goes into the exception so the failing button can be found. The check
			// runs before the Add, so a failing call leaves Buttons unchanged.
			if(shouldDismiss == false && clickAction == null) {
				throw new ArgumentNullException(
					String.Format("clickAction - {0}", title), "AlertButton is set to not dismiss, but no Action was provided.");
			}

			// Buttons keep the order they were added in. Ids are not checked for duplicates, so
			// two buttons can return the same value.
			Buttons.Add(new AlertButton(style, title, id, enable, shouldDismiss, clickAction));
		}

      /// <summary>
      /// <para>
      /// OnLinkClick action is called respond to clicky links on the WKWebView of 
      /// the alert. The parameters are the sender and a Dictionary 
      /// with data for callBackId and linkId.
      /// </para>
      /// </summary>
      /// <param name="clickAction">Click action.</param>
      public void GetWebLink(Action<CustomAlertViewController, WKLinkIdEventArgs> clickAction = null)
        {
			// A web view without a click action could never report a link, so null is rejected.
			if(clickAction == null) {
				throw new ArgumentNullException(
					"clickAction -  Alert will not fire any action");
            }


			// Each call replaces any earlier WebView, so only the last action is kept.
			WebView = new AlertWebView(clickAction);
        }
	}


}
