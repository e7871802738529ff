/*
 * Runs a wizard page that shows a title and a two-part HTML body, and forwards wizard button
 * clicks and cancel answers to its own view model. Unlike the sibling pages, the view model and
 * session Guid here are instance fields. Each new controller therefore builds a fresh view model
 * and calls FirstTimeInit on its first appearance. Property changes are listened to only between
 * ViewWillAppear and ViewWillDisappear, and only ShowCancelConfirmation acts on them.
 */
using System;
using AppKit;
using Foundation;
using Gotham_Common;
using Gotham_CustomControls;
using IXVEVO.ExtensionsVm.OobeSetup;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using System.ComponentModel;

namespace Oobe.UsbSetupOfWifi
{
	public partial class UsbSoftLandingViewController : OobeViewController
	{

		public UsbSoftLandingViewController (IntPtr handle) : base (handle)
		{
			Initialize();
		}
		
		[Foundation.Export ("initWithCoder:")]
		public UsbSoftLandingViewController (NSCoder coder) : base (coder)
		{
			Initialize();
		}
		
		public UsbSoftLandingViewController () : base ("NSView", NSBundle.MainBundle)
		{
			Initialize();
		}
		
		private void Initialize()
		{
			if (_vm == null)
			{
				_vm = new OobeUsbSoftLandingViewModel(BaseViewController._deviceManager, BaseViewController._logHelper);
			}
		}

		public override void ViewDidLoad ()
		{
			base.ViewDidLoad();
			Wizard.CurrentOobeVm = _vm;
			string title = _resourceInstance.GetString("SoftLandingTitle.Text");
			if (title == null)
			{
				Console.WriteLine("!! ERROR !! Cannot load strings from 'ResourceModuleId.OobeSetup'");
			}
			SoftLandingTitle.StringValue = title;
			
			// The two body strings are joined with a pair of HTML line breaks; a null lookup adds
			// nothing, as C# concatenation treats null as empty.
			string content = _resourceInstance.GetString("SoftLandingBody.Text") + "<br><br>";
			content += _resourceInstance.GetString("SoftLandingBody2.Text");
			SoftLandingText.SetWebViewContent(content, true, false, "HPSimplified-Light", 18, 1.7);
		}
		
		public override void ViewWillAppear()
		{
			base.ViewWillAppear();
			// The session Guid is per instance like the view model, so FirstTimeInit runs once
			// per wizard session for each controller, including a newly made one.
			if (!Wizard.OobeSession.Equals(_currentSession))
			{
				_currentSession = Wizard.OobeSession;
				OobeExtCommandEventArgs args = Wizard.OobeCommandArgs;
				_vm.FirstTimeInit(args);
			}
			_vm.PropertyChanged += VM_PropertyChanged;
		}
		
		public override void ViewDidAppear ()
		{
			base.ViewDidAppear();
			if (!_appeared)
			{
				// _appeared is set before the miniaturize check, so if the first appearance
				// happens while miniaturized, Initialize is never called for this instance.
				_appeared = true;
				if (BaseViewController.LastNSWinState != LAST_NSWIN_STATE.Did_Miniaturize)
				{
					_vm.Initialize();
				}
			}
		}
		
		public override void ViewWillDisappear ()
		{
			base.ViewWillDisappear();
			_vm.PropertyChanged -= VM_PropertyChanged;
		}
		
		private void VM_PropertyChanged (object sender, PropertyChangedEventArgs e)
		{
			string prop = e.PropertyName;
			string msg = "Property " + prop + " : ";
			// Only ShowCancelConfirmation changes the UI; every other property name falls to the
			// default branch.
			InvokeOnMainThread(() =>
			{
				switch (prop)
				{
					case "ShowCancelConfirmation":
						msg += _vm.ShowCancelConfirmation.ToString();
						if (_vm.ShowCancelConfirmation)
						{
							Wizard.DisplayCancelConfirmation(_vm);
						}
						break;
					
					default:
						msg += "unhandled";
						break;
				}
			});
		}
		

		public override void HandleHomeButtonClick(object sender, EventArgs args)
		{
			_vm.CancelButtonHandler();
		}

		public override void HandleRightButtonClick(object sender, EventArgs args)
		{
			_vm.NextButtonHandler();
		}
		
		public override void HandleConfirmCancelClick(object sender, ConfirmCancelArgs args)
		{
			if (args.Value == ConfirmCancelResponse.Ok)
			{
				_vm.CancelConfirmedHandler();
			}
			else if (args.Value == ConfirmCancelResponse.Install)
			{
				_vm.ManualInstallHandler();
			}
			else if (args.Value == ConfirmCancelResponse.Cancel)
			{
				_vm.HideCancelDialog();
			}
		}

		/// <summary>
		/// These are instance fields, not static as in the other pages, so this state lives and
		/// dies with this controller.
		/// </summary>
		Guid _currentSession;
		OobeUsbSoftLandingViewModel _vm;
		bool _appeared;

	}
}
