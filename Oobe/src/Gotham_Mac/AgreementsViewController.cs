/*
 * Drives an agreements page with two localized web-view checkboxes and a Continue button.
 * ViewDidLoad builds the view model once and picks a page type from the flow it is in.
 * ViewWillAppear fills and sizes the web views, wires the privacy link handlers on first
 * appearance only, and subscribes to view model changes, which flip PersonalizedDataCheck on the
 * main thread. The view model reaches the child controller through the segue or through
 * ViewDidLoad, whichever runs second. Continue locks every option, shows progress and hands
 * control to the window's main view controller.
 */
using System;
using System.Collections.Generic;

using AppKit;
using Foundation;
using DryIoc;
using Gotham_Common;
using Gotham_CustomControls;
using IXVEVO.ExtensionsVm.PrinterControlContentVm;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.Http;
using IXVEVO.Jarvis.SysUtils;
using HPResourceInstance.Abstractions;
using WebKit;
using CoreGraphics;

namespace Gotham_Mac
{
	[Register("AgreementsViewController")]
	public partial class AgreementsViewController : BaseViewController
	{
		/// <summary>
		/// Set in PrepareForSegue; it may exist before _vm does, so ViewDidLoad assigns the view
		/// model to it again once it is created.
		/// </summary>
		AgreementSubViewController _destVc;
		public AgreementsPageViewModel _vm;
		public List<ToolbarItem> AgreementsToolbarItems;
		/// <summary>
		/// Checked by both link blocks in ViewWillAppear but set only inside the second, so both
		/// handlers are added on the first appearance and neither is added again.
		/// </summary>
		private bool _linkHandlersAdded = false;

        /// <summary>
        /// Static, so it is shared by every instance and resolved only by the first Initialize
        /// call.
        /// </summary>
        private static IResourceInstance _resourceInstance = null;

		private bool _waitingForData = false;
		/// <summary>
		/// Exported with Will/DidChangeValue so Cocoa bindings observe it; it is true from a
		/// Continue click until the view disappears.
		/// </summary>
		[Export("WaitingForData")]
		public bool WaitingForData
		{
			get { return _waitingForData; }
			set
			{
				WillChangeValue("WaitingForData");
				_waitingForData = value;
				DidChangeValue("WaitingForData");
			}
		}
		
		private bool _personalizedDataCheck = false;
		/// <summary>
		/// Kept as the inverse of the view model's AcceptDefaultSettings, and reset to false on
		/// each appearance.
		/// </summary>
		[Export("PersonalizedDataCheck")]
		public bool PersonalizedDataCheck
		{
			get { return _personalizedDataCheck; }
			set
			{
				WillChangeValue("PersonalizedDataCheck");
				_personalizedDataCheck = value;
				DidChangeValue("PersonalizedDataCheck");
			}
		}

        /// <summary>
        /// All three constructors end in Initialize; the parameterless one loads the
        /// "AgreementsView" nib from the main bundle.
        /// </summary>
        public AgreementsViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public AgreementsViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        public AgreementsViewController() : base("AgreementsView", NSBundle.MainBundle)
        {
            Initialize();
        }

		void Initialize()
		{
            if (_resourceInstance == null)
            {
                _resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.OwsCommon);
            }

			Name = "WHAT GOES HERE";
            // The plain bar centres the title between flexible spaces; AgreementsToolbarItems adds
            // navigation and home items and three fixed spaces on the right.
            ToolbarItems = new List<ToolbarItem> { ToolbarItem.NSToolbarFlexibleSpaceItem, ToolbarItem.Title, ToolbarItem.NSToolbarFlexibleSpaceItem };
			AgreementsToolbarItems = new List<ToolbarItem> {
				ToolbarItem.Navigation, ToolbarItem.Home,
				ToolbarItem.NSToolbarFlexibleSpaceItem, ToolbarItem.Title, ToolbarItem.NSToolbarFlexibleSpaceItem,
				ToolbarItem.NSToolbarSpaceItem, ToolbarItem.NSToolbarSpaceItem, ToolbarItem.NSToolbarSpaceItem};
		}

        public async override void ViewDidLoad()
		{
			base.ViewDidLoad();
			EnableContinueButton(false);

            // Welcome flow gives FirstSetup as a guest, upgrade flow gives FirstSetup as a member,
            // and anything else gives Connected as a guest.
            ContentType thePageType = ContentType.Connected;
            UserType hpMemberType = UserType.Guest;
			if (InWelcomeContent)
            {
                thePageType = ContentType.FirstSetup;
            }
            else if (InUpgradeFlow)
            {
                thePageType = ContentType.FirstSetup;
                hpMemberType = UserType.HpMember;
            }
            else
            {
                thePageType = ContentType.Connected;
            }

            // The view model is built only once, so a reloaded view keeps the settings already
            // read.
            if (_vm == null)
			{
			    var titleBarVM = new MacShellTitleBar();
			    _vm = new AgreementsPageViewModel(TheContainer.Resolve<ISystemInfo>(), TheContainer?.Resolve<IHttpProvider>(), _appSettings, _deviceManager, _deviceManager?.Logger);
			    if (_destVc != null)
			        _destVc.VM = _vm;
				// Awaited before StartTime is set; the agreements settings below are initialized
				// on every load, new view model or not.
				await _vm.InitializeSettings(_appVersionCurrent, _appSettings, "HPSmartSettings.xml", thePageType, hpMemberType, titleBarVM, _connectionHelper);
			    _vm.StartTime = _start;
			}
			await _vm.InitializeAgreementsSettings(thePageType);
		}

		public override void ViewWillAppear()
        {
			base.ViewWillAppear();

            // Wraps each localized text in a paragraph with 15px text and 1.7 line height before
            // it goes into a web view.
            string lineHeight =
                "<p style=\"font-family:HPSimplified-Regular;font-size:15px;line-height:1.7;\">";
            string LineEnd = "</p>";

            // Set up Default Settings Web View
            AcceptCheckboxView.SetWebViewContent(lineHeight + _resourceInstance.GetString("AcceptSettings_Default.Text") + LineEnd, true, false);
            AcceptCheckboxView.MakeTextStandardSize(this);
			AcceptCheckboxView.TranslatesAutoresizingMaskIntoConstraints = false;
            AcceptCheckboxView.MainFrame.FrameView.AllowsScrolling = false;
            // Scrolling is off, so once the page loads the height constraint is set to the
            // document's height to show all the text.
            AcceptCheckboxView.FinishedLoad += (sender, e) => {
                AcceptCheckboxViewHeight.Constant = e.ForFrame.FrameView.DocumentView.Frame.Height;
                AcceptCheckboxView.UpdateConstraints();
            };
            // Set up Continue Button.
            Continue_Button.Title = _resourceInstance.GetString("Continue.Content");
            // Set up the Privacy link on this web view, on the first appearance only
            if (!_linkHandlersAdded) {
            // Reacts only to the privacy link id and opens it in the default browser through
            // NSWorkspace.
            AcceptCheckboxView.LinkIdEvent += (sender, e) => {
                if (e.Id.Equals("hpPrivacyStatementId"))
                {
                    NSWorkspace.SharedWorkspace.OpenUrl (new NSUrl("http://www.vendor.example/go/privacy"));
                    Console.WriteLine ("Go to IXVEVO Privacy!");
                }
            };
            }

            // Set up Personalized Settings Web View
            PersonalizedDataCheck = false;
            PersonalizedAcceptCheckboxView.SetWebViewContent(lineHeight + _resourceInstance.GetString("AcceptSettings_Personalized.Text") + LineEnd, true, false);
			PersonalizedAcceptCheckboxView.MakeTextStandardSize(this);
			PersonalizedAcceptCheckboxView.TranslatesAutoresizingMaskIntoConstraints = false;
            PersonalizedAcceptCheckboxView.MainFrame.FrameView.AllowsScrolling = false;
			PersonalizedAcceptCheckboxView.FinishedLoad += (sender, e) => {
                PersonalizedCheckHeight.Constant = e.ForFrame.FrameView.DocumentView.Frame.Height;
                PersonalizedAcceptCheckboxView.UpdateConstraints();
            };
            // Set up the Privacy link on this web view, on the first appearance only
            if (!_linkHandlersAdded) {
            _linkHandlersAdded = true;
            PersonalizedAcceptCheckboxView.LinkIdEvent += (sender, e) => {
                if (e.Id.Equals("hpPrivacyStatementId"))
                {
                    NSWorkspace.SharedWorkspace.OpenUrl (new NSUrl("http://www.vendor.example/go/privacy"));
                    Console.WriteLine ("Go to IXVEVO Privacy!");
                }
            };
            }

			// Sets View.Frame from View.Superview, so it needs the view to already be in a
			// superview.
			PrepViewController();

			// Add event handler for PropertyChanged
			_vm.PropertyChanged += VM_PropertyChanged;
		}

		public override void ViewDidAppear()
		{
			base.ViewDidAppear();
		}

		/// <summary>
		/// Only AcceptDefaultSettings is handled; for example, true gives PersonalizedDataCheck
		/// false and false gives true. The work is sent to the main thread because the setter
		/// raises KVO that bindings act on.
		/// </summary>
		void VM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			var prop = e.PropertyName;

			System.Diagnostics.Debug.WriteLine("Property "+prop+" : ");

			InvokeOnMainThread(() =>
			{
				// prop was captured before the dispatch, so the check uses the name from this
				// event.
				if (prop == nameof(_vm.AcceptDefaultSettings)) 
				{
					if (_vm.AcceptDefaultSettings)
						PersonalizedDataCheck = false;
					else
						PersonalizedDataCheck = true;
				}
			});
		}

		void PrepViewController()
		{
            // The bottom accept area is shown only in the welcome or upgrade flows.
            ShowBottomAgreementsView(InWelcomeContent || InUpgradeFlow);
			View.Frame = View.Superview.Frame;
		}

        void RecalcContentSize()
        {
            var mid = TopScrollView.DocumentView.Bounds.Size.Height;
            var frame = TopScrollView.ContentSize.Height;

            // The offset is the document height minus the visible height; for a 1200-high document
            // in a 400-high view the clip view scrolls to y = 800, then the scrollers are synced
            // to it.
            var locationOfContent = new CGPoint(0, mid - frame);
            TopScrollView.ContentView.ScrollToPoint(locationOfContent);
            TopScrollView.ReflectScrolledClipView(TopScrollView.ContentView);
        }

        public override void ViewWillDisappear()
		{
			base.ViewWillDisappear();

			// Stopping the spinner and clearing the flag keeps a later visit from opening in the
			// busy state.
			ProgressIndicator.StopAnimation(this);
			WaitingForData = false;
		}

		/////////////////////////////////////////////////////////////////////////////
		//
		// LockAllOptions & DisableContinueButton
		//
		/////////////////////////////////////////////////////////////////////////////
		void LockAllOptionsAndDisableContinue()
		{
            // Turns off Continue, the accept checkbox and the child controller's options, so
            // nothing changes while the main page starts.
            EnableContinueButton(false);
			AcceptCheckBox.Enabled = false;

			_destVc?.EnableAllOptions(false);
		}

		/////////////////////////////////////////////////////////////////////////////
		//
		// Show/Hide Bottom AgreementsView
		//
		/////////////////////////////////////////////////////////////////////////////
		void ShowBottomAgreementsView(bool isShown)
		{
			// The grey layer background is applied whether the view is shown or hidden.
			BottomAccept_View.Hidden = !isShown;
			BottomAccept_View.WantsLayer = true;
			BottomAccept_View.Layer.BackgroundColor = NSColor.LightGray.CGColor;
		}

		/////////////////////////////////////////////////////////////////////////////
		//
		// Enable/Disable Continue Button
		//
		/////////////////////////////////////////////////////////////////////////////
		void EnableContinueButton(bool isEnabled)
		{
			Continue_Button.Enabled = isEnabled;
		}

		/////////////////////////////////////////////////////////////////////////////
		//
		// ContentViewResized
		//
		/////////////////////////////////////////////////////////////////////////////
		public void ContentViewResized()
		{
		}

        /////////////////////////////////////////////////////////////////////////////
        //
        // PrepareForSegue Callback
        //
        /////////////////////////////////////////////////////////////////////////////
        public override void PrepareForSegue(NSStoryboardSegue segue, NSObject sender)
		{
			// Grab reference to the destination view controller			
            _destVc = (AgreementSubViewController)segue.DestinationController;
			// _vm is still null if this segue runs before ViewDidLoad; in that case ViewDidLoad
			// assigns it later.
			_destVc.VM = _vm;
		}

		/////////////////////////////////////////////////////////////////////////////
		/////////////////////////////////////////////////////////////////////////////
		//
		// Event Callbacks
		//
		/////////////////////////////////////////////////////////////////////////////
		/////////////////////////////////////////////////////////////////////////////

		/////////////////////////////////////////////////////////////////////////////
		//
		// AcceptAgreements_Click Callback - Enables ContinueButton when State == On
		//
		/////////////////////////////////////////////////////////////////////////////
		[Action("AcceptAgreements_Click:")]
		void AcceptAgreements_Click(NSObject sender)
		{
			// Any state other than Off, mixed included, counts as accepted and enables Continue.
			bool buttonOn = (((NSButton)sender).State != NSCellStateValue.Off);
			EnableContinueButton(buttonOn);
		}

		/////////////////////////////////////////////////////////////////////////////
		//
		// OnContinue_Click Callback
		//
		/////////////////////////////////////////////////////////////////////////////
		[Action("OnContinue_Click:")]
		void OnContinue_Click(NSObject sender)
		{
			// Flag, lock and spinner come first so the page shows busy before the first-launch
			// visit is recorded and control moves to the main page.
			WaitingForData = true;
			LockAllOptionsAndDisableContinue();
			ProgressIndicator.StartAnimation(this);
			_appSettings.SetPageVisited("FirstAppLaunchComplete", "AppLevel", "Visit");
			IsFirstLaunch = true;
            // Drill down here to get to ViewController and call StartupMainPage;
            (NSApplication.SharedApplication.KeyWindow.ContentViewController as ViewController).StartupMainPage();
		}
	}
}
