using System;
using Gotham_CustomControls;
using AppKit;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.CoreVm;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;

namespace Gotham_Common
{
    #region Event Arguments

    /// <summary>
    /// Arguments passed when an AppCommand happens. For example, an AppCommand of
    /// Refresh might be called in response to a mouse click or a menu item.
    /// </summary>
    public class AppCommandArgs : EventArgs
    {
		/// <summary>
		/// The command event that was fired.
		/// </summary>
		/// <value>The command.</value>
		public AppCommand Command
		{
			// Set only in the constructor, so every handler of one event sees the same command and
			// argument.
			get;
			private set;
		}

		/// <summary>
		/// Any argument passed along with the event.
		/// </summary>
		/// <value>The argument.</value>
		public Object Arg
		{
			get;
			private set;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Gotham_Common.AppCommandArgs"/> class.
		/// </summary>
		/// <param name="cmd">Cmd.</param>
		/// <param name="arg">Argument.</param>
		public AppCommandArgs(AppCommand cmd, Object arg = null)
		{
			// Arg defaults to null, so handlers must not assume a payload.
			Command = cmd;
			Arg = arg;
		}
    }

    /// <summary>
    /// EventArgs passed when a SubViewCommand happens - that is, the toolbar
    /// action buttons that are common to more than one subView.
    /// </summary>
    public class SubViewCommandArgs : EventArgs
    {
		/// <summary>
		/// The command event that was fired.
		/// </summary>
		/// <value>The command.</value>
        public SubViewCommand Command
        {
            get;
            private set;
        }

		/// <summary>
		/// Any argument passed along with the event.
		/// </summary>
		/// <value>The argument.</value>
        public Object Arg
        {
            get;
            private set;
        }

		/// <summary>
		/// Initializes a new instance of the <see cref="Gotham_Common.SubViewCommandArgs"/> class.
		/// </summary>
		/// <param name="cmd">The command event that was fired.</param>
		/// <param name="arg">Argument.</param>
        public SubViewCommandArgs(SubViewCommand cmd, Object arg)
        {
            // Unlike AppCommandArgs, arg has no default here, so callers pass it explicitly,
            // possibly as null.
            Command = cmd;
            Arg = arg;
        }
    }

    /// <summary>
    /// EventArgs for navigating to a different page within the SubView.
    /// </summary>
    public class NavigationCommandArgs : EventArgs
    {
		/// <summary>
		/// The page to navigate to.
		/// </summary>
		/// <value>The PageId.</value>
        public PageId Command
        {
            get;
            private set;
        }

		/// <summary>
		/// Gets a value indicating whether this 
		/// <see cref="Gotham_Common.NavigationCommandArgs"/> uses a stack
		/// navigation pattern - navigate forward and save the last page to support
		/// going forward, or "traveling back".
		/// </summary>
		/// <value><c>true</c> if stack nav; otherwise, <c>false</c>.</value>
        public bool StackNav
        {
            get;
            private set;
        }

		/// <summary>
		/// Gets the argument passed with the event.
		/// </summary>
		/// <value>The argument</value>
        public Object Arg
        {
            get;
            private set;
        }

		/// <summary>
		/// Initializes a new instance of the <see cref="Gotham_Common.NavigationCommandArgs"/> class.
		/// </summary>
		/// <param name="cmd">The PageId to navigate to.</param>
		/// <param name="stackNav">Should this be part of a stack navigation pattern.</param>
		/// <param name="param">Argument.</param>
        public NavigationCommandArgs(PageId cmd, bool stackNav = false, Object param = null)
        {
            // StackNav defaults to false, so a plain navigation does not record a page to return
            // to.
            Command = cmd;
            StackNav = stackNav;
            Arg = param;
        }
    }

    /// <summary>
    /// Toolbar status command args. 
    /// </summary>
    public class ToolbarStatusCommandArgs : EventArgs
    {
		/// <summary>
		/// The current status.
		/// </summary>
		/// <value>The status.</value>
		public StatusType Status
		{
			get;
			private set;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Gotham_Common.ToolbarStatusCommandArgs"/> class.
		/// </summary>
		/// <param name="status">Status.</param>
		public ToolbarStatusCommandArgs(StatusType status)
		{
			// A single status value, fixed when the event is raised.
			Status = status;
		}
    }


    /// <summary>
    /// Device authentication command args.
    /// </summary>
    public class DeviceAuthCommandArgs : EventArgs
    {
		/// <summary>
		/// The device auth view model being used.
		/// </summary>
		/// <value>The auth view model.</value>
		public DeviceAuthenticationVm AuthVm
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the type of authentication to perform.
		/// </summary>
		/// <value>The type of auth.</value>
		public String AuthType
		{
			get;
			private set;
		}
		/// <summary>
		/// Gets the launch source.
		/// </summary>
		/// <value>The source that launched the authentication event.</value>
		public string LaunchFrom
		{
			get;
			private set;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DeviceAuthCommandArgs"/> class.
		/// </summary>
		/// <param name="authVm">Auth vm.</param>
		/// <param name="type">Type.</param>
		/// <param name="launchFrom">Launch from.</param>
		public DeviceAuthCommandArgs(
			DeviceAuthenticationVm authVm,
			String type,
			String launchFrom)
        {
			// None of the values is checked, so any of them may be null.
			AuthVm = authVm;
			AuthType = type;
			LaunchFrom = launchFrom;
        }
    }

    /// <summary>
    /// Alert result command args. 
    /// </summary>
    public class AlertResultCommandArgs : EventArgs
    {
		/// <summary>
		/// Gets the value passed with the AlertButton.
		/// </summary>
		/// <value>The value passed as part of the associated <see cref="Gotham_CustomControls.AlertButton"/></value>
		public int Value
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the arg optionally provided on the original <see cref="Gotham_Common.AlertArguments"/>, passed as part
		/// of the return.
		/// </summary>
		/// <value>The optional arg.</value>
		public object OptionalArg
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the AlertButton that was clicked.
		/// </summary>
		/// <value>The button.</value>
		public AlertButton Button
		{
			get;
			private set;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AlertResultCommandArgs"/> class.
		/// </summary>
		/// <param name="value">Value.</param>
		/// <param name="button">Button.</param>
		/// <param name="optionalArg">Optional argument from the original AlertList.</param>
		public AlertResultCommandArgs(
			int value,
			AlertButton button,
			Object optionalArg)
		{
			// This constructor leaves Web null.
			Value = value;
			Button = button;
			OptionalArg = optionalArg;
		}

		/// <summary>
		/// Gets the AlertWebView passed with the result.
		/// </summary>
        public AlertWebView Web
        {
            get;
            private set;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AlertResultCommandArgs"/> class.
        /// </summary>
        /// <param name="optionalArg">Optional argument from the original AlertList.</param>
        /// <param name="web">Web view of the alert.</param>
        public AlertResultCommandArgs(
            object optionalArg,
			AlertWebView web)
        {
            // This constructor leaves Value at 0 and Button null, so a handler that reads Button
            // or Value should first check which kind of result it received.
            Web = web;
			OptionalArg = optionalArg;
        }
    }

	/// <summary>
	/// Carries one bool with a command and cannot be changed after construction.
	/// </summary>
	public class BoolCommandArgs : EventArgs
    {
		/// <summary>
		/// Gets if the bool was true or false.
		/// </summary>
		/// <value>The value.</value>
        public bool Value
        {
			get;
			private set;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BoolCommandArgs"/> class.
        /// </summary>
        /// <param name="value">Value.</param>
        public BoolCommandArgs(bool value)
        {
            Value = value;
        }
    }


	/// <summary>
	/// Carries one int with a command and cannot be changed after construction.
	/// </summary>
	public class IntCommandArgs : EventArgs
    {
		/// <summary>
		/// Gets the value of the int.
		/// </summary>
		/// <value>The value.</value>
        public int Value
        {
			get;
			private set;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IntCommandArgs"/> class.
        /// </summary>
        /// <param name="value">Value.</param>
        public IntCommandArgs(int value)
        {
            Value = value;
        }
    }
     
    #endregion
}
