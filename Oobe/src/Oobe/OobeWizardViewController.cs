/*
 * Runs a multi-page printer setup wizard in one view controller, whose fixed left, middle, right
 * and hyperlink buttons frame a content area that is swapped for each page. Requests from the
 * title bar's NavigationEvent reach HandleNavigationCommand, which maps each PageId to a
 * storyboard controller, sets the shared buttons through key-value-observed properties, calls
 * DisplaySubview and pushes the id on the back stack. Button clicks and cancel-dialog choices are
 * raised as events for subscribers instead of being acted on here. CreateOobeCommandEventArgs must
 * run before the view first appears, because ViewWillAppear takes the navigation service from
 * OobeCommandArgs. Pages requested while the window is minimized are recorded and replayed when it
 * reappears.
 */
using System;
using System.Collections.Generic;
using System.Reflection.Emit;
using System.Threading.Tasks;
using AppKit;
using Foundation;
using Gotham_Common;
using Gotham_CustomControls;
using Gotham_Mac;
using Gotham_Mac.Oobe.HpcOwsWowPrint;
using IXVEVO.CoreVm;
using IXVEVO.DataCollection;
using IXVEVO.Diagnostics.Abstractions;
using IXVEVO.ExtensionsVm.ExtensionBase;
using IXVEVO.ExtensionsVm.OobeSetup;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.Auth;
using IXVEVO.Jarvis.DevSettings;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.WebView;
using IXVEVO.SetupUtils;
using IXVEVO.SetupUtils.Abstractions;
using HPResourceInstance.Abstractions;
using Microsoft.Azure.NotificationHubs;
using Newtonsoft.Json;
using IXVEVO.Jarvis.Definitions;
using System.Linq;
using IXVEVO.Jarvis.Storage;
using DryIoc;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.WebViewCore;
using Oobe.ConnectClient;
using Oobe.HpcOwsWowPrint;
using Oobe.UsbSetupOfWifi;
using Oobe.WirelessPrinterSetup;
using Oobe.SmbOnboarding;
using IXVEVO.Jarvis.SysUtils;
using Oobe.ManualPrinterSetup;
using Oobe;
using IXVEVO.Jarvis.Http;

namespace Oobe
{
    /// <summary>
    /// Register exposes the class to the Objective-C runtime under this name, so a storyboard or
    /// nib that names OobeWizardViewController can instantiate it.
    /// </summary>
    [Register("OobeWizardViewController")]
    public class OobeWizardViewController : BaseViewController
    {
        /// <summary>
        /// Each instance gets a fresh Guid in Initialize, so two wizard controllers never share a
        /// session id. The field is public and writable, so any holder of the controller can read
        /// or replace it.
        /// </summary>
        public Guid OobeSession;

        /// <summary>
        /// Every construction path calls Initialize, so the session id, toolbar items and cached
        /// texts are set however the controller is created. This path wraps an existing native
        /// object handle.
        /// </summary>
        public OobeWizardViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        /// <summary>
        /// Export of initWithCoder: is the selector Cocoa calls when the controller is decoded from
        /// an archived storyboard or nib, so this is the path taken for storyboard-created
        /// instances.
        /// </summary>
        [Export("initWithCoder:")]
        public OobeWizardViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        /// <summary>
        /// This path loads the nib named OobeWizardView from the main bundle, and the View property
        /// later casts the loaded root view to OobeWizardView.
        /// </summary>
        public OobeWizardViewController() : base("OobeWizardView", NSBundle.MainBundle)
        {
            Initialize();
        }

        /// <summary>
        /// Initialize only reads registered resources and sets plain fields. It touches no outlets,
        /// because outlets are not connected until the view loads.
        /// </summary>
        private void Initialize()
        {
            OobeSession = Guid.NewGuid();
            Name = AppName;
            // This list is kept as the normal toolbar. ShellTitleBar_DisableNavigationEvent and
            // HandleNavigationCommand hand the same list back to restore the toolbar after it has
            // been emptied.
            ToolbarItems = new List<ToolbarItem> { ToolbarItem.Home, ToolbarItem.Title };

            // When no resource module is registered for OobeSetup, this returns null, the block is
            // skipped and all six cached texts stay null. Button titles assigned from them later
            // are then null.
            _resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.OobeSetup);
            if (_resourceInstance != null)
            {
                // These strings are read once per controller and reused by many
                // HandleNavigationCommand cases. A change of resource language after construction
                // therefore does not reach these cached texts. Other strings in this class are
                // looked up at the moment they are needed.
                _cancelText = _resourceInstance.GetString("Cancel.Content");
                _continueText = _resourceInstance.GetString("Continue.Content");
                _notNowText = _resourceInstance.GetString("NotNow.Content");
                _printText = _resourceInstance.GetString("Print.Content");
                _connectText = _resourceInstance.GetString("Connect.Content");
                _skipPrintText = _resourceInstance.GetString("ChooseFileSkipPrintingText.Text");
            }
        }

         /// <summary>
        /// Called when [homeButton is Clicked].
        /// </summary>
        public event EventHandler<EventArgs> HomeButtonClickEvent = (object c, EventArgs d) => { };

        /// <summary>
        /// Called When Left Button is Clicked.
        /// </summary>
        public event EventHandler<EventArgs> LeftButtonClickEvent = (object c, EventArgs d) => { };

        /// <summary>
        /// Called when [middleButton is Clicked].
        /// </summary>
        public event EventHandler<EventArgs> MiddleButtonClickEvent = (object c, EventArgs d) => { };

        /// <summary>
        /// Occurs when [rightButton is Clicked].
        /// </summary>
        public event EventHandler<EventArgs> RightButtonClickEvent = (object c, EventArgs d) => { };

        /// <summary>
        /// Raised from the HyperLink_Click handler that ViewWillAppear attaches to
        /// HyperlinkMiddleButton, with this controller as sender. Like the other events here, it
        /// starts with an empty lambda, so it can be invoked without a null check even when nobody
        /// has subscribed.
        /// </summary>
        public event EventHandler<EventArgs> HyperLinkMiddleButtonClickEvent = (object c, EventArgs d) => { };

        /// <summary>
        /// Occurs when a button of the cancel confirmation is clicked.
        /// </summary>
        public event EventHandler<ConfirmCancelArgs> ConfirmCancelClickEvent = (object c, ConfirmCancelArgs d) => { };

        /// <summary>
        /// Occurs when a device is selected.
        /// </summary>
        public event DeviceSelectedDelegate DeviceSelected = (DeviceModel c) => { };

        /// <summary>
        /// Signature for DeviceSelectedDelegate
        /// </summary>
        /// <param name="device"></param>
        public delegate void DeviceSelectedDelegate(DeviceModel device);

        /// <summary>
        /// Supplies the setup helper whose NavigationService and state the wizard relies on.
        /// CreateOobeCommandEventArgs assigns a new instance. ViewWillAppear dereferences
        /// OobeCommandArgs.OobeSetupHelper the first time, so this must be set before the view is
        /// first shown.
        /// </summary>
        public OobeExtCommandEventArgs OobeCommandArgs
        {
            get { return _oobeCommandArgs; }
            set { _oobeCommandArgs = value; }
        }

        private OobeExtCommandEventArgs _oobeCommandArgs;

        /// <summary>
        /// Handed unchanged to the invite page controller in the PageId.Invite case. Nothing else
        /// in this class reads it.
        /// </summary>
        public CancelPageViewModel CurrentOobeVm;

        /// <summary>
        /// Localized button captions taken from the OobeSetup resources in Initialize. Each is null
        /// when no resource instance was registered.
        /// </summary>
        private string _cancelText, _continueText, _notNowText, _skipPrintText, _printText, _connectText;
        /// <summary>
        /// Becomes true on the first ViewDidAppear, so the wizard is sent to OobeInitialize only
        /// once per controller and not on every reappearance.
        /// </summary>
        private bool _appeared;
        /// <summary>
        /// The title bar that raises navigation requests. It is taken from OobeCommandArgs the
        /// first time the view will appear and then kept for the controller's lifetime.
        /// </summary>
        private MacShellTitleBar _navService;
        /// <summary>
        /// Last page requested by Temp_NavigationEventHandler while the window was minimized.
        /// PageId.Undefined means that no page is waiting to be shown.
        /// </summary>
        private PageId _navigatedPage;

        /// <summary>
        /// Built by CreateOobeCommandEventArgs and then shared through
        /// OobeCommandArgs.OobeSetupHelper.
        /// </summary>
        private OobeSetupHelper oobeSetupHelper;

        /// <summary>
        /// Used only when both OobeTestMode and OobeViewMode are set. The first non-Home navigation
        /// request is performed and sets this flag, and later requests only show an alert.
        /// </summary>
        private bool _thViewStarted;

        /// <summary>
        /// Keeps ViewWillAppear from adding a second HyperLink_Click handler on later appearances,
        /// which would raise HyperLinkMiddleButtonClickEvent twice per click.
        /// </summary>
        private bool _hyperlinkClickAttached;

        /// <summary>
        /// The right grey shaded box to display
        /// </summary>
        protected NSView RightGreyShadedBox;

        /// <summary>
        /// Hides the base View property with a typed cast. Reading it throws InvalidCastException
        /// if the loaded root view is not an OobeWizardView.
        /// </summary>
        public new OobeWizardView View
        {
            get { return (OobeWizardView)base.View; }
        }

        /// <summary>
        /// Public read-only access to the private button outlets, for example to toggle Enabled,
        /// which has no bound property. HandleNavigationCommand uses WizardLeftButton and
        /// WizardRightButton this way.
        /// </summary>
        public NSButton WizardLeftButton
        {
            get { return LeftButton; }
        }

        public NSButton WizardMiddleButton
        {
            get { return MiddleButton; }
        }

        public NSButton WizardRightButton
        {
            get { return RightButton; }
        }

        public NSButton WizardHyperLinkMiddleButton
        {
            get { return HyperlinkMiddleButton; }
        }

        /// <summary>
        /// Returns whichever shaded box the latest ViewWillAppear created. It is null before the
        /// first appearance.
        /// </summary>
        public NSView WizardRightGreyShadedBox
        {
            get { return RightGreyShadedBox; }
        }

        #region Bindings

        /// <summary>
        /// OobeTestMode and OobeViewMode together switch navigation into the special mode of
        /// ShellTitleBar_NavigationEvent. Many page cases also use that mode to copy SelectedDevice
        /// into the setup helper.
        /// </summary>
        private bool _oobeTestMode;
        private bool _oobeViewMode;
        private IResourceInstance _resourceInstance;
        /// <summary>
        /// Page counters that ViewDidAppear resets to zero before the first navigation to
        /// OobeInitialize.
        /// </summary>
        private int _currPageNdx, _greatestPageNdx;

        /// <summary>
        /// One-based form of _currPageNdx. For example, index 0 gives page 1 and index 2 gives page
        /// 3.
        /// </summary>
        private int CurrentPageNumber
        {
            get { return _currPageNdx + 1; }
        }

        /// <summary>
        /// Backing fields of the exported button properties. The nib's bindings observe the
        /// exported keys, not these fields, so changing a field directly does not update the
        /// button.
        /// </summary>
        private string _leftButtonText;
        private bool _leftButtonVisible;
        private string _middleButtonText;
        private bool _middleButtonVisible;
        private string _rightButtonText;
        private bool _rightButtonVisible;
        private bool _rightButtonProgress;
        private bool _hypermiddleButtonVisible;
        private string _hypermiddleButtonText;

        private bool _rightGreyShadedBarVisible;

        /// <summary>
        /// Each exported property follows the same pattern: WillChangeValue, store, DidChangeValue.
        /// Observers bound to the key are told of the change only through this pair, and the key
        /// string must match the Export name exactly or the bound control never updates.
        /// </summary>
        [Export("OobeTestMode")]
        public bool OobeTestMode
        {
            get
            {
                return _oobeTestMode;
            }
            set
            {
                this.WillChangeValue("OobeTestMode");
                _oobeTestMode = value;
                this.DidChangeValue("OobeTestMode");
            }
        }

        /// <summary>
        /// Has effect only together with OobeTestMode. With both set, page cases copy the selected
        /// device into the setup helper and navigation requests after the first one are answered
        /// with an alert.
        /// </summary>
        [Export("OobeViewMode")]
        public bool OobeViewMode
        {
            get
            {
                return _oobeViewMode;
            }
            set
            {
                this.WillChangeValue("OobeViewMode");
                _oobeViewMode = value;
                this.DidChangeValue("OobeViewMode");
            }
        }

        /// <summary>
        /// Set to true at the start of every HandleNavigationCommand, so a page that wants the left
        /// button hidden must set it back to false in its own case.
        /// </summary>
        [Export("LeftButtonVisible")]
        public bool LeftButtonVisible
        {
            get
            {
                return _leftButtonVisible;
            }
            set
            {
                this.WillChangeValue("LeftButtonVisible");
                _leftButtonVisible = value;
                this.DidChangeValue("LeftButtonVisible");
            }
        }

        /// <summary>
        /// Page cases assign this even when they hide the left button, so the caption is already
        /// correct if the button is shown later.
        /// </summary>
        [Export("LeftButtonText")]
        public string LeftButtonText
        {
            get
            {
                return _leftButtonText;
            }
            set
            {
                this.WillChangeValue("LeftButtonText");
                _leftButtonText = value;
                this.DidChangeValue("LeftButtonText");

                // SizeToFit runs after DidChangeValue, once observers have received the new
                // caption, so the button is sized to the new text. LeftButton must be connected by
                // then, so this setter cannot be used before the view has loaded.
                LeftButton.SizeToFit();
            }
        }

        /// <summary>
        /// Several cases hide the middle button while still assigning MiddleButtonText, so the
        /// hidden caption is ready if the page later shows the button.
        /// </summary>
        [Export("MiddleButtonVisible")]
        public bool MiddleButtonVisible
        {
            get
            {
                return _middleButtonVisible;
            }
            set
            {
                this.WillChangeValue("MiddleButtonVisible");
                _middleButtonVisible = value;
                this.DidChangeValue("MiddleButtonVisible");
            }
        }

        /// <summary>
        /// Same pattern as LeftButtonText. The middle button is resized only after its bound title
        /// has changed.
        /// </summary>
        [Export("MiddleButtonText")]
        public string MiddleButtonText
        {
            get
            {
                return _middleButtonText;
            }
            set
            {
                this.WillChangeValue("MiddleButtonText");
                _middleButtonText = value;
                this.DidChangeValue("MiddleButtonText");

                MiddleButton.SizeToFit();
            }
        }

        /// <summary>
        /// Hiding the button leaves its Enabled state unchanged. HandleNavigationCommand sets
        /// WizardRightButton.Enabled separately on every navigation.
        /// </summary>
        [Export("RightButtonVisible")]
        public bool RightButtonVisible
        {
            get
            {
                return _rightButtonVisible;
            }
            set
            {
                this.WillChangeValue("RightButtonVisible");
                _rightButtonVisible = value;
                this.DidChangeValue("RightButtonVisible");
            }
        }

        /// <summary>
        /// The right button is resized to fit its new caption, for example after switching from the
        /// continue text to the connect text on MatchingPrinterNetworkConnect.
        /// </summary>
        [Export("RightButtonText")]
        public string RightButtonText
        {
            get
            {
                return _rightButtonText;
            }
            set
            {
                this.WillChangeValue("RightButtonText");
                _rightButtonText = value;
                this.DidChangeValue("RightButtonText");
                RightButton.SizeToFit();
            }
        }

        /// <summary>
        /// Set to true together with hiding the right button when it is clicked on
        /// DiscoveredPrinterFound, MatchingPrinterFinish or ChooseConnection.
        /// HandleNavigationCommand sets it back to false on the next navigation.
        /// </summary>
        [Export("RightButtonProgress")]
        public bool RightButtonProgress
        {
            get
            {
                return _rightButtonProgress;
            }
            set
            {
                this.WillChangeValue("RightButtonProgress");
                _rightButtonProgress = value;
                this.DidChangeValue("RightButtonProgress");
            }
        }

        /// <summary>
        /// The key spells Hyperlink with a lowercase l, while the visibility key below uses
        /// HyperLink. Bindings must use each spelling exactly as exported.
        /// </summary>
        [Export("HyperlinkMiddleButtonText")]
        public string HyperlinkMiddleButtonText
        {
            get
            {
                return _hypermiddleButtonText;
            }
            set
            {
                this.WillChangeValue("HyperlinkMiddleButtonText");
                _hypermiddleButtonText = value;
                this.DidChangeValue("HyperlinkMiddleButtonText");

                // The hyperlink control is resized after its bound text changes, so the
                // skip-printing text on the congratulations page is not clipped.
                HyperlinkMiddleButton.SizeToFit();
            }
        }

        /// <summary>
        /// HandleNavigationCommand hides the hyperlink on every navigation, and only the
        /// OwsWowPrintOobeCongratulations case sets this back to true.
        /// </summary>
        [Export("HyperLinkMiddleButtonVisible")]
        public bool HyperLinkMiddleButtonVisible
        {
            get
            {
                return _hypermiddleButtonVisible;
            }
            set
            {
                this.WillChangeValue("HyperLinkMiddleButtonVisible");
                _hypermiddleButtonVisible = value;
                this.DidChangeValue("HyperLinkMiddleButtonVisible");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [rightGreyShadedBar is visible].
        /// </summary>
        public bool RightGreyShadedBarVisible
        {
            // This property has no Export attribute, so Objective-C bindings cannot reach it, and
            // it shows or hides the box directly instead.
            get
            {
                return _rightGreyShadedBarVisible;
            }
            set
            {
                this.WillChangeValue("RightgreyShadedBarVisible");
                _rightGreyShadedBarVisible = value;
                // Writes Hidden on the box most recently created by ViewWillAppear. Setting the
                // property before the first appearance would dereference a null box, so it may
                // only be used after the view has appeared once.
                RightGreyShadedBox.Hidden = !_rightGreyShadedBarVisible;
                this.DidChangeValue("RightgreyShadedBarVisible");
            }
        }

        #endregion Bindings

        /// <summary>
        /// ViewWillAppear runs on every appearance, including a return from minimize. Each time it
        /// subscribes to the navigation events, attaches the hyperlink handler once, and creates
        /// and pins a new hidden shaded box on the right edge.
        /// </summary>
        public override void ViewWillAppear()
        {
            base.ViewWillAppear();
            // Replaces only the font face of the hyperlink button and keeps the point size from
            // the nib.
            HyperlinkMiddleButton.Font = NSFont.FromFontName("HPSimplified-Regular", HyperlinkMiddleButton.Font.PointSize);

            // The navigation service is fetched only once. The as-cast gives null if the helper's
            // NavigationService is not a MacShellTitleBar, and the next line then dereferences it.
            if (_navService == null)
            {
                _navService = OobeCommandArgs.OobeSetupHelper.NavigationService as MacShellTitleBar;
            }

            // These subscriptions are added on each appearance and removed in ViewWillDisappear,
            // so the controller holds exactly one subscription per event while it is on screen.
            _navService.NavigationEvent += ShellTitleBar_NavigationEvent;
            _navService.DisableNavigationEvent += ShellTitleBar_DisableNavigationEvent;
            // This lambda is attached once, on the first appearance, and kept for later ones.
            if (!_hyperlinkClickAttached)
            {
                _hyperlinkClickAttached = true;
                HyperlinkMiddleButton.HyperLink_Click += (sender, e) =>
                {
                    // Forwards the click with this controller as sender, so subscribers see the
                    // wizard and not the hyperlink control.
                    HyperLinkMiddleButtonClickEvent(this, EventArgs.Empty);
                };
            }

            // The box is 300 points wide and as tall as the view. For a 1000 by 600 view, its
            // starting frame is x 700, y 0, width 300, height 600.
            int width = 300;
            RightGreyShadedBox = new NSView();
            RightGreyShadedBox.Frame = new CoreGraphics.CGRect(base.View.Frame.Width - width, 0, width, base.View.Frame.Height);
            RightGreyShadedBox.WantsLayer = true;
            RightGreyShadedBox.Layer.BackgroundColor = NSColor.FromRgb(32f, 32f, 32f).CGColor;
            // With autoresizing translation turned off, the frame above only sets the starting
            // width. Position and size then come from the constraints alone.
            RightGreyShadedBox.TranslatesAutoresizingMaskIntoConstraints = false;

            // A fixed width taken from the frame, plus top, trailing and bottom pinned to the
            // wizard view, keep a full-height strip on the right edge that follows window
            // resizing.
            NSLayoutConstraint[] constraints = new NSLayoutConstraint[]
            {
                NSLayoutConstraint.Create(RightGreyShadedBox,NSLayoutAttribute.Width, NSLayoutRelation.Equal, 1.0f, (nfloat)RightGreyShadedBox.Frame.Width),
                NSLayoutConstraint.Create(RightGreyShadedBox, NSLayoutAttribute.Top, NSLayoutRelation.Equal, this.View, NSLayoutAttribute.Top, 1.0f, (nfloat)0.0f),
                NSLayoutConstraint.Create(RightGreyShadedBox, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, this.View, NSLayoutAttribute.Trailing, 1.0f, (nfloat)0.0f),
                NSLayoutConstraint.Create(RightGreyShadedBox, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, this.View, NSLayoutAttribute.Bottom, 1.0f, (nfloat)0.0f),
            };

            // Inserting the box below ContentView keeps page content drawn on top of the shaded
            // strip.
            base.View.AddSubview(RightGreyShadedBox, NSWindowOrderingMode.Below, ContentView);

            // Constraints are activated only after the box has been added, because AppKit requires
            // the constrained views to share an ancestor in the view hierarchy when constraints
            // are activated.
            NSLayoutConstraint.ActivateConstraints(constraints);
            // The strip starts hidden and becomes visible only through RightGreyShadedBarVisible.
            RightGreyShadedBox.Hidden = true;
        }

        /// <summary>
        /// ViewDidAppear starts the flow on the first appearance and replays any page that was
        /// requested while the window was minimized.
        /// </summary>
        public override void ViewDidAppear()
        {
            base.ViewDidAppear();
            if (!_appeared)
            {
                _appeared = true;

                // If the very first appearance is a return from miniaturize, the initial
                // navigation is skipped. The counters and the OobeInitialize page are set up only
                // on a normal first showing.
                if (LastNSWinState != LAST_NSWIN_STATE.Did_Miniaturize)
                {
                    _currPageNdx = 0;
                    _greatestPageNdx = 0;

                    // Goes through the title bar rather than calling HandleNavigationCommand
                    // directly, so the request comes back through ShellTitleBar_NavigationEvent
                    // like any other navigation.
                    _navService.NavigateTo(PageId.OobeInitialize);
                }
            }

            // After un-minimizing, the recording handler added in ViewWillDisappear is removed.
            // ViewWillAppear has already put back the normal handlers.
            if (LastNSWinState == LAST_NSWIN_STATE.Did_Miniaturize)
            {
                _navService.NavigationEvent -= Temp_NavigationEventHandler;
                // If user has moved to a new page while minimized, navigate to that page
                if (_navigatedPage != PageId.Undefined)
                {
                    // The state is cleared only when a page is waiting. Example: a request for
                    // MatchingPrinterFound arrives while minimized, is stored in _navigatedPage,
                    // and is shown here; _navigatedPage then goes back to Undefined.
                    LastNSWinState = LAST_NSWIN_STATE.None;
                    // Only the page id was recorded, so the replayed navigation carries no Param
                    // from the original event.
                    HandleNavigationCommand(this, new NavigationCommandArgs(_navigatedPage,false));
                    _navigatedPage = PageId.Undefined;
                }
            }
        }

        /// <summary>
        /// Unsubscribes from the title bar so a hidden wizard does not act on navigation requests,
        /// and clears the application's IsAfuInProgress flag.
        /// </summary>
        public override void ViewWillDisappear()
        {
            base.ViewWillDisappear();

            if (_navService != null)
            {
                _navService.NavigationEvent -= ShellTitleBar_NavigationEvent;
                _navService.DisableNavigationEvent -= ShellTitleBar_DisableNavigationEvent;
                if (LastNSWinState == LAST_NSWIN_STATE.Will_Miniaturize)
                {
                    // When the window is about to be minimized, requests are recorded instead of
                    // handled, and ViewDidAppear replays the last one after the window is
                    // restored.
                    _navService.NavigationEvent += Temp_NavigationEventHandler;
                }

                AppDelegate appDelegate = NSApplication.SharedApplication.Delegate as AppDelegate;
                // IsAfuInProgress is set by ShellTitleBar_DisableNavigationEvent. Clearing it here
                // keeps the flag from outliving the wizard's time on screen. The as-cast assumes
                // the application delegate is an AppDelegate.
                appDelegate.IsAfuInProgress = false;
            }
        }

        /// <summary>
        /// Stores only the latest page. If several requests arrive while minimized, only the last
        /// one is replayed.
        /// </summary>
        public void Temp_NavigationEventHandler(object sender, MacShellTitleBar.NavigationEventArgs e)
        {
            _navigatedPage = e.Page;
            System.Console.WriteLine("Attempted to navigate to OOBE page " + _navigatedPage.ToString() + " while minimized");
        }

        /// <summary>
        /// In test and view mode, Home clears the back stack and leaves, the first other page is
        /// shown, and later pages only produce an alert. Otherwise every request goes to
        /// HandleNavigationCommand together with the event's Param. HandleNavigationCommand does
        /// not read its sender argument.
        /// </summary>
        public virtual void ShellTitleBar_NavigationEvent(object sender, MacShellTitleBar.NavigationEventArgs e)
        {
            PageId page = e.Page;

            // Navigate to ...
            if (OobeTestMode && OobeViewMode)
            {
                //On OOBE View mode if pageid is Home, we need to go directly to mainview
                if (page == PageId.Home)
                {
                    //On OOBEView mode, clear backstack to avoid static page load
                    //User should able to see toolbar while getting redirected to home page
                    OobeCommandArgs.OobeSetupHelper.NavigationService.ClearBackStack();
                    RaiseNavigationCommandEvent(PageId.Home);
                }
                else if (!_thViewStarted)
                {
                    // The flag is set before navigating, so any further request raised while this
                    // navigation runs already takes the alert branch.
                    _thViewStarted = true;
                    HandleNavigationCommand(page, new NavigationCommandArgs(page, false));
                }
                else
                {
                    // The alert shows the Objective-C class name and the requested page. RunModal
                    // blocks until it is dismissed, and no navigation takes place in this branch.
                    var alert = new NSAlert()
                    {
                        AlertStyle = NSAlertStyle.Warning,
                        MessageText = Class.Name,
                        InformativeText = $"Attempting to navigate to {page.ToString()}"
                    };

                    alert.RunModal();
                }
            }
            else
            {
                HandleNavigationCommand(page, new NavigationCommandArgs(page, false, e.Param));
            }
        }

        /// <summary>
        /// Acts only while the wizard is on OwsWowPrintStartOws. A true value empties the toolbar
        /// and sets IsAfuInProgress, and false restores ToolbarItems. Requests on any other page
        /// are ignored.
        /// </summary>
        public virtual void ShellTitleBar_DisableNavigationEvent(object sender, MacShellTitleBar.BoolNavigationEventArgs e)
        {
            bool value = e.Value;
            if (ViewType == PageId.OwsWowPrintStartOws)
            {
                AppDelegate appDelegate = NSApplication.SharedApplication.Delegate as AppDelegate;
                appDelegate.IsAfuInProgress = value;

                if (value)
                {
                    // An empty item list removes the Home and Title items, so the toolbar offers
                    // no way out while the flag is set.
                    RaiseSubViewCommandEvent(SubViewCommand.SetToolbar, new ToolbarArguments(new List<ToolbarItem>(), base.Name, string.Empty));
                }
                else
                {
                    RaiseSubViewCommandEvent(SubViewCommand.SetToolbar, new ToolbarArguments(ToolbarItems, base.Name, string.Empty));
                }
            }
        }

        /// <summary>
        /// Precondition: e must be a NavigationCommandArgs, because the as-cast result is
        /// dereferenced on the next line. The method resets the shared buttons, shows the page
        /// chosen by the switch, and pushes the command on the back stack unless the case turned
        /// that off.
        /// </summary>
        public override void HandleNavigationCommand(object sender, EventArgs e)
        {
            // Only BackToMainScreen and the default branch set this to false, so every page shown
            // inside the wizard ends up on the back stack, and so does PrinterReady.
            bool addToBackStack = true;
            NavigationCommandArgs navigationCommandArgs = e as NavigationCommandArgs;
            PageId command = navigationCommandArgs.Command;

            // Update the "right button state"...
            this.LeftButtonVisible = true;
            // Enabled is not part of the bound properties, so it is reset here. Otherwise a right
            // button disabled by MatchingPrinterNetworkConnect, ConnectionWifi, SetRegionLanguage,
            // AfuSetting or OwsWowPrintOobeManualInstall would stay disabled on the next page.
            this.WizardLeftButton.Enabled = true;
            this.MiddleButtonVisible = true;
            this.RightButtonVisible = true;
            this.WizardRightButton.Enabled = true;
            this.RightButtonProgress = false;
            // The hyperlink is hidden by default and only the congratulations case shows it again.
            this.HyperLinkMiddleButtonVisible = false;

            AppDelegate appDelegate = NSApplication.SharedApplication.Delegate as AppDelegate;
            // If the previous page emptied the toolbar through the disable event, the normal
            // toolbar is restored and the flag cleared before the new page is shown.
            if (appDelegate.IsAfuInProgress)
            {
                RaiseSubViewCommandEvent(SubViewCommand.SetToolbar, new ToolbarArguments(ToolbarItems, base.Name, string.Empty));
                appDelegate.IsAfuInProgress = false;
            }

            // Log: From .. to..
            string msg = $"OobeWizard is navigating from {ViewType} to {command}.";
            _logHelper?.LogInfo(LogLevel.DBG, msg, false);

            // When data is passed as OOBE will use this data, a reference is required
            if (OobeCommandArgs != null)
                this.OobeCommandArgs.OobeSetupHelper.AppStorage = TheContainer.Resolve<IAppStorage>();

            // Show the appropriate page...
            switch (command)
            {
                // This case handles showing NoNetwork view (isoFreeJourney)
                case PageId.OobeNoNetwork:
                    // Page cases share one sequence: load the named storyboard, instantiate the
                    // identifier and cast it (InvalidCastException if the class differs), set
                    // Wizard, set the buttons, pass SelectedDevice, and call DisplaySubview with
                    // ContentView as host. Captions are often assigned even for hidden buttons.
                    var sb = NSStoryboard.FromName("ConnectClient", NSBundle.MainBundle);
                    NoNetworkViewController vc = (NoNetworkViewController)sb.InstantiateControllerWithIdentifier("OobeNoNetworkID");

                    vc.Wizard = this;

                    LeftButtonVisible = false;
                    LeftButtonText = _cancelText;
                    MiddleButtonVisible = false;
                    MiddleButtonText = _resourceInstance.GetString("OpenSettingsButton.Content");
                    RightButtonVisible = true;
                    // The right button is visible but starts disabled through the outlet itself,
                    // the same object WizardRightButton returns. The prepared middle caption opens
                    // settings, although the middle button is hidden for now.
                    RightButton.Enabled = false;
                    RightButtonText = _continueText;
                    vc.SelectedDevice = SelectedDevice;

                    DisplaySubview(vc, command, ContentView);

                    break;

                // This case handles showing Network Only Ethernet step view (isoFreeJourney)
                case PageId.EthernetPrepare:
                    var nsb = NSStoryboard.FromName("ConnectClient", NSBundle.MainBundle);
                    // The Ethernet page hides all three buttons. Only the captions are prepared.
                    EthernetViewController vce = (EthernetViewController)nsb.InstantiateControllerWithIdentifier("OobeEthernetID");

                    vce.Wizard = this;


                    LeftButtonVisible = false;
                    LeftButtonText = _cancelText;
                    MiddleButtonVisible = false;
                    RightButtonVisible = false;
                    RightButtonText = _continueText;
                    vce.SelectedDevice = SelectedDevice;

                    DisplaySubview(vce, command, ContentView);

                    break;

                // This case handles showing the initialize view (isoFreeJourney)
                case PageId.OobeInitialize:
                    var initializeViewBoard = NSStoryboard.FromName("ConnectClient", NSBundle.MainBundle);

                    // OobeInitialize is the page that ViewDidAppear requests on the first
                    // appearance, so it is normally the first entry on the back stack.
                    var initializeViewController = (InitializeViewController)initializeViewBoard
                        .InstantiateControllerWithIdentifier("OobeInitializeViewID");

                    initializeViewController.Wizard = this;

                    LeftButtonVisible = false;
                    LeftButtonText = _cancelText;
                    MiddleButtonVisible = false;
                    RightButtonVisible = false;
                    RightButtonText = _continueText;
                    initializeViewController.SelectedDevice = SelectedDevice;

                    DisplaySubview(initializeViewController, command, ContentView);

                    break;

                // This case handles showing Network Only Turn on Printer step view (isoFreeJourney) and (ManualPrinterSetup)
                case PageId.TurnOnPrinter:
                    var stb = NSStoryboard.FromName("ConnectClient", NSBundle.MainBundle);
                    // TurnPrinterOn shows only a visible, enabled right button with the continue
                    // caption.
                    TurnPrinterOnViewController vct = (TurnPrinterOnViewController)stb.InstantiateControllerWithIdentifier("OobeTurnPrinterOnID");

                    vct.Wizard = this;

                    LeftButtonVisible = false;
                    LeftButtonText = _cancelText;
                    MiddleButtonVisible = false;
                    RightButtonVisible = true;
                    RightButtonText = _continueText;
                    vct.SelectedDevice = SelectedDevice;

                    DisplaySubview(vct, command, ContentView);

                    break;

                case PageId.ResetPrinter:
                    // ResetPrinter hides all three buttons and assigns no captions or device, so
                    // the captions left by the previous page stay in place.
                    var resetBeaconBoard = NSStoryboard.FromName("ConnectClient", NSBundle.MainBundle);
                    ResetBeaconViewController resetBeaconViewController =
                        (ResetBeaconViewController)resetBeaconBoard.InstantiateControllerWithIdentifier("OobeResetBeaconId");

                    resetBeaconViewController.Wizard = this;

                    LeftButtonVisible = false;
                    MiddleButtonVisible = false;
                    RightButtonVisible = false;
                    DisplaySubview(resetBeaconViewController, command, ContentView);

                    break;

                // This case handles showing the beaconing printer selection view (isoFreeJourney)
                case PageId.SelectBeaconingPrinter:
                    var selectBeaconingPrinterViewBoard = NSStoryboard.FromName("ConnectClient", NSBundle.MainBundle);
                    // The beaconing printer list hides all three buttons, so leaving this page
                    // depends on the page controller itself.
                    SelectBeaconingPrinterViewController SelectBeaconingPrinterViewController = (SelectBeaconingPrinterViewController)selectBeaconingPrinterViewBoard
                        .InstantiateControllerWithIdentifier("OobeSelectBeaconingPrinterID");

                    SelectBeaconingPrinterViewController.Wizard = this;

                    LeftButtonVisible = false;
                    LeftButtonText = _cancelText;
                    MiddleButtonVisible = false;
                    RightButtonVisible = false;
                    RightButtonText = _continueText;
                    SelectBeaconingPrinterViewController.SelectedDevice = SelectedDevice;

                    DisplaySubview(SelectBeaconingPrinterViewController, command, ContentView);

                    break;

                //Discovered Printers view for Manual Setup usecase only.
                case PageId.SelectDiscoveredPrinter:
                    var selectDiscoveredPrinterViewBoard = NSStoryboard.FromName("ConnectClient", NSBundle.MainBundle);
                    // Used only by the manual setup flow. The buttons are hidden just as on the
                    // beaconing list above.
                    var SelectDiscoveredPrinterViewController =
                        (SelectDiscoveredPrinterViewController)selectDiscoveredPrinterViewBoard.InstantiateControllerWithIdentifier("OobeSelectDiscoveredPrinterID");

                    SelectDiscoveredPrinterViewController.Wizard = this;

                    LeftButtonVisible = false;
                    LeftButtonText = _cancelText;
                    MiddleButtonVisible = false;
                    RightButtonVisible = false;
                    RightButtonText = _continueText;
                    SelectDiscoveredPrinterViewController.SelectedDevice = SelectedDevice;

                    DisplaySubview(SelectDiscoveredPrinterViewController, command, ContentView);

                    break;

                // This case handles showing Network Only matching printer FOUND view (isoFreeJourney)
                case PageId.MatchingPrinterFound:
                    var printerFoundstb = NSStoryboard.FromName("ConnectClient", NSBundle.MainBundle);
                    // From here on, many cases also copy the selected device into the setup helper
                    // when both test flags are set. That copy dereferences SelectedDevice.Device,
                    // so SelectedDevice must not be null in that mode.
                    PrinterFoundViewController printerFoundVC = (PrinterFoundViewController)printerFoundstb.InstantiateControllerWithIdentifier("OobePrinterFoundViewID");

                    printerFoundVC.Wizard = this;

                    LeftButtonVisible = false;
                    LeftButtonText = _cancelText;
                    MiddleButtonVisible = false;
                    RightButtonVisible = true;
                    RightButtonText = _continueText;
                    printerFoundVC.SelectedDevice = SelectedDevice;

                    if (OobeTestMode && OobeViewMode)
                    {
                        OobeCommandArgs.OobeSetupHelper.CurrentDevice = SelectedDevice.Device.DeviceModel;
                        // Besides the device, the display name is copied, as it also is for
                        // MatchingPrinterFinish and DiscoveredPrinterFound.
                        OobeCommandArgs.OobeSetupHelper.NetworkPrinterDisplayName = SelectedDevice.DisplayName;
                    }

                    DisplaySubview(printerFoundVC, command, ContentView);

                    break;

                // Unlike most cases, the device is passed only when one is selected. With no
                // selection, the controller keeps whatever SelectedDevice it had from
                // instantiation.
                case PageId.UsbToWifiScanForNetworkWirelessDeviceSelect:
                    var selectWifiPwdViewBoard = NSStoryboard.FromName("ConnectClient", NSBundle.MainBundle);
                    var selectWifiPwdViewController =
                    (SelectWifiPasswordViewController)selectWifiPwdViewBoard.InstantiateControllerWithIdentifier("SelectWifiID");

                    selectWifiPwdViewController.Wizard = this;

                    LeftButtonVisible = false;
                    MiddleButtonVisible = false;
                    RightButtonVisible = true;
                    RightButtonText = _continueText;

                    if (SelectedDevice != null)
                        selectWifiPwdViewController.SelectedDevice = SelectedDevice;

                    DisplaySubview(selectWifiPwdViewController, command, ContentView);

                    break;
                // This case handles showing matching printer used connecting network(isoFreeJourney)
                case PageId.MatchingPrinterNetworkConnect:
                    var printerNetworkSb = NSStoryboard.FromName("ConnectClient", NSBundle.MainBundle);
                    // The network-connect page hides the right button and also disables it, with
                    // the connect caption prepared for when it is shown.
                    PrinterNetworkViewController printerNetworkVC = (PrinterNetworkViewController)printerNetworkSb.InstantiateControllerWithIdentifier("OobePrinterNetworkViewID");

                    printerNetworkVC.Wizard = this;

                    LeftButtonVisible = false;
                    LeftButtonText = _cancelText;
                    MiddleButtonVisible = false;
                    WizardRightButton.Enabled = false;
                    RightButtonVisible = false;
                    RightButtonText = _connectText;
                    printerNetworkVC.SelectedDevice = SelectedDevice;

                    if (OobeTestMode && OobeViewMode)
                    {
                        OobeCommandArgs.OobeSetupHelper.CurrentDevice = SelectedDevice.Device.DeviceModel;
                    }

                    DisplaySubview(printerNetworkVC, command, ContentView);

                    break;

                // This case handles showing NetworkPrinterSetup success page (isoFreeJourney)
                case PageId.MatchingPrinterFinish:
                    var printerConnectedStoryBoard = NSStoryboard.FromName("ConnectClient", NSBundle.MainBundle);
                    // MatchingPrinterFinish is one of the three pages where a right-button click
                    // turns the button into a progress state, through OnRightButton_Click.
                    PrinterConnectedViewController printerConnectedViewController = (PrinterConnectedViewController)printerConnectedStoryBoard.InstantiateControllerWithIdentifier("OobePrinterConnectedID");

                    printerConnectedViewController.Wizard = this;

                    LeftButtonVisible = false;
                    LeftButtonText = _cancelText;
                    MiddleButtonVisible = false;
                    RightButtonVisible = true;
                    RightButtonText = _continueText;
                    printerConnectedViewController.SelectedDevice = SelectedDevice;

                    if (OobeTestMode && OobeViewMode)
                    {
                        OobeCommandArgs.OobeSetupHelper.CurrentDevice = SelectedDevice.Device.DeviceModel;
                        OobeCommandArgs.OobeSetupHelper.NetworkPrinterDisplayName = SelectedDevice.DisplayName;
                    }

                    DisplaySubview(printerConnectedViewController, command, ContentView);

                    break;

                // This case handles showing Network Only Discovered printer FOUND view (isoFreeJourney)
                case PageId.DiscoveredPrinterFound:
                    var discoveredPrinterFoundstb = NSStoryboard.FromName("ConnectClient", NSBundle.MainBundle);
                    // DiscoveredPrinterFound also switches the right button to progress when it is
                    // clicked.
                    DiscoveredPrinterFoundViewController discoveredPrinterFoundVC = (DiscoveredPrinterFoundViewController)discoveredPrinterFoundstb.InstantiateControllerWithIdentifier("OobeDiscoveredPrinterFoundID");

                    discoveredPrinterFoundVC.Wizard = this;

                    LeftButtonVisible = false;
                    LeftButtonText = _cancelText;
                    MiddleButtonVisible = false;
                    RightButtonVisible = true;
                    RightButtonText = _continueText;
                    discoveredPrinterFoundVC.SelectedDevice = SelectedDevice;

                    if (OobeTestMode && OobeViewMode)
                    {
                        OobeCommandArgs.OobeSetupHelper.CurrentDevice = SelectedDevice.Device.DeviceModel;
                        OobeCommandArgs.OobeSetupHelper.NetworkPrinterDisplayName = SelectedDevice.DisplayName;
                    }

                    DisplaySubview(discoveredPrinterFoundVC, command, ContentView);

                    break;


                #region ManualPrinterSetup Usecase
                case PageId.WiFiOrUsbSetupManually:
                    // Loaded from the WirelessPrinterSetup storyboard, not ConnectClient. All
                    // three buttons are hidden.
                    var wirelessStoryboard = NSStoryboard.FromName("WirelessPrinterSetup", NSBundle.MainBundle);
                    ConnectionsViewController wiFiOrUsbSetupManually =
                        (ConnectionsViewController)wirelessStoryboard.InstantiateControllerWithIdentifier("OobeConnectionsID");

                    wiFiOrUsbSetupManually.Wizard = this;

                    LeftButtonVisible = false;
                    LeftButtonText = _cancelText;
                    MiddleButtonVisible = false;
                    RightButtonVisible = false;
                    RightButtonText = _continueText;
                    wiFiOrUsbSetupManually.SelectedDevice = SelectedDevice;

                    DisplaySubview(wiFiOrUsbSetupManually, command, ContentView);

                    break;

                //ManualPrinterSetup Usecase - This UI should handle navigation to both Wired or Wireless connection ...
                case PageId.ChooseConnection:
                    // From this case on, the manual setup pages use the left button as a visible
                    // Back button, with a caption fetched from the resources on each navigation.
                    var manualChooseConnectionStoryboard = NSStoryboard.FromName("ManualPrinterSetup", NSBundle.MainBundle);
                    var connectionsViewController = (ChooseConnectionViewController)manualChooseConnectionStoryboard
                        .InstantiateControllerWithIdentifier("ChooseConnectionID");

                    connectionsViewController.Wizard = this;

                    LeftButtonVisible = true;
                    LeftButtonText = _resourceInstance.GetString("Back.Content");
                    MiddleButtonVisible = false;
                    RightButtonVisible = true;
                    RightButtonText = _continueText;
                    connectionsViewController.SelectedDevice = SelectedDevice;

                    if (OobeTestMode && OobeViewMode)
                    {
                        OobeCommandArgs.OobeSetupHelper.CurrentDevice = SelectedDevice.Device.DeviceModel;
                    }

                    DisplaySubview(connectionsViewController, command, ContentView);

                    break;

                case PageId.SetupChoice:
                    // SetupChoice hides the right button and does not assign its caption, so the
                    // caption from the previous page stays in place.
                    var manualSetupChoiceStoryboard = NSStoryboard.FromName("ManualPrinterSetup", NSBundle.MainBundle);
                    var setupChoiceViewController =
                        (SetupChoiceViewController)manualSetupChoiceStoryboard.InstantiateControllerWithIdentifier("SetupChoiceID");

                    setupChoiceViewController.Wizard = this;

                    LeftButtonVisible = true;
                    LeftButtonText = _resourceInstance.GetString("Back.Content");
                    MiddleButtonVisible = false;
                    RightButtonVisible = false;
                    setupChoiceViewController.SelectedDevice = SelectedDevice;

                    if (OobeTestMode && OobeViewMode)
                    {
                        OobeCommandArgs.OobeSetupHelper.CurrentDevice = SelectedDevice.Device.DeviceModel;
                    }

                    DisplaySubview(setupChoiceViewController, command, ContentView);

                    break;

                // ManualPrinterSetup Usecase - Handle navigation to WifiSetupHelp View
                case PageId.WifiSetupHelp:
                    // The right button is visible, but no caption is assigned, so it shows the
                    // caption set by the page navigated from.
                    var wifiSetupHelpStoryboard = NSStoryboard.FromName("ManualPrinterSetup", NSBundle.MainBundle);
                    var wifiSetupHelpViewController =
                        (WifiSetupHelpViewController)wifiSetupHelpStoryboard.InstantiateControllerWithIdentifier("WifiSetupHelpID");

                    wifiSetupHelpViewController.Wizard = this;

                    LeftButtonVisible = true;
                    LeftButtonText = _resourceInstance.GetString("Back.Content");
                    MiddleButtonVisible = false;
                    RightButtonVisible = true;
                    wifiSetupHelpViewController.SelectedDevice = SelectedDevice;

                    if (OobeTestMode && OobeViewMode)
                    {
                        OobeCommandArgs.OobeSetupHelper.CurrentDevice = SelectedDevice.Device.DeviceModel;
                    }

                    DisplaySubview(wifiSetupHelpViewController, command, ContentView);

                    break;

                // ManualPrinterSetup Usecase - Handle navigation to UsbSetupHelp View
                case PageId.UsbSetupHelp:
                    var usbSetupHelpStoryboard = NSStoryboard.FromName("ManualPrinterSetup", NSBundle.MainBundle);
                    var usbSetupHelpViewController =
                        (UsbSetupHelpViewController)usbSetupHelpStoryboard.InstantiateControllerWithIdentifier("UsbSetupHelpID");

                    usbSetupHelpViewController.Wizard = this;

                    LeftButtonVisible = true;
                    LeftButtonText = _resourceInstance.GetString("Back.Content");
                    MiddleButtonVisible = false;
                    RightButtonVisible = true;
                    usbSetupHelpViewController.SelectedDevice = SelectedDevice;

                    if (OobeTestMode && OobeViewMode)
                    {
                        OobeCommandArgs.OobeSetupHelper.CurrentDevice = SelectedDevice.Device.DeviceModel;
                    }

                    DisplaySubview(usbSetupHelpViewController, command, ContentView);

                    break;

                // ManualPrinterSetup Usecase - Handle navigation to NetworkSetupHelp View
                case PageId.NetworkSetupHelp:
                    // Like the other help pages, this page keeps the left Back button and shows
                    // the right button without assigning a caption.
                    var networkSetupHelpStoryboard = NSStoryboard.FromName("ManualPrinterSetup", NSBundle.MainBundle);
                    var networkSetupHelpViewController =
                        (NetworkSetupHelpViewController)networkSetupHelpStoryboard.InstantiateControllerWithIdentifier("NetworkSetupHelpID");

                    networkSetupHelpViewController.Wizard = this;

                    LeftButtonVisible = true;
                    LeftButtonText = _resourceInstance.GetString("Back.Content");
                    MiddleButtonVisible = false;
                    RightButtonVisible = true;
                    networkSetupHelpViewController.SelectedDevice = SelectedDevice;

                    if (OobeTestMode && OobeViewMode)
                    {
                        OobeCommandArgs.OobeSetupHelper.CurrentDevice = SelectedDevice.Device.DeviceModel;
                    }

                    DisplaySubview(networkSetupHelpViewController, command, ContentView);

                    break;
                // ManualPrinterSetup Usecase - Handle navigation to ConnectionEthernet View
                case PageId.ConnectionEthernet:
                    // Ethernet and both USB connection pages use the connect-printer caption on
                    // the right button instead of continue.
                    var connectionEthernetStoryboard = NSStoryboard.FromName("ManualPrinterSetup", NSBundle.MainBundle);
                    var connectionEthernetViewController =
                        (ConnectionEthernetViewController)connectionEthernetStoryboard.InstantiateControllerWithIdentifier("ConnectionEthernetViewID");

                    connectionEthernetViewController.Wizard = this;

                    LeftButtonVisible = true;
                    LeftButtonText = _resourceInstance.GetString("Back.Content");
                    MiddleButtonVisible = false;
                    RightButtonVisible = true;
                    RightButtonText = _resourceInstance.GetString("ConnectPrinterBtn.Content");
                    connectionEthernetViewController.SelectedDevice = SelectedDevice;

                    if (OobeTestMode && OobeViewMode)
                    {
                        OobeCommandArgs.OobeSetupHelper.CurrentDevice = SelectedDevice.Device.DeviceModel;
                    }

                    DisplaySubview(connectionEthernetViewController, command, ContentView);

                    break;

                // ManualPrinterSetup Usecase - Handle navigation to ConnectionWifi View
                case PageId.ConnectionWifi:
                    // The right button starts disabled with the continue caption. The caption is
                    // fetched from the resources here rather than taken from the cached
                    // _continueText.
                    var connectionWifiStoryboard = NSStoryboard.FromName("ManualPrinterSetup", NSBundle.MainBundle);
                    var connectionWifiViewController =
                        (ConnectionWifiViewController)connectionWifiStoryboard.InstantiateControllerWithIdentifier("ConnectionWifiViewID");

                    connectionWifiViewController.Wizard = this;

                    LeftButtonVisible = true;
                    LeftButtonText = _resourceInstance.GetString("Back.Content");
                    MiddleButtonVisible = false;
                    RightButtonVisible = true;
                    WizardRightButton.Enabled = false;
                    RightButtonText = _resourceInstance.GetString("Continue.Content");
                    connectionWifiViewController.SelectedDevice = SelectedDevice;

                    if (OobeTestMode && OobeViewMode)
                    {
                        OobeCommandArgs.OobeSetupHelper.CurrentDevice = SelectedDevice.Device.DeviceModel;
                    }

                    DisplaySubview(connectionWifiViewController, command, ContentView);

                    break;

                case PageId.ConnectionUsb:
                    // ManualPrinterSetup Usecase - Handle navigation to ConnectionUsb View
                    var connectionUsbStoryboard = NSStoryboard.FromName("ManualPrinterSetup", NSBundle.MainBundle);
                    // Same button layout as ConnectionEthernet: visible Back and connect-printer
                    // buttons.
                    var connectionUsbViewController =
                        (ConnectionUsbViewController)connectionUsbStoryboard.InstantiateControllerWithIdentifier("ConnectionUsbViewID");

                    connectionUsbViewController.Wizard = this;

                    LeftButtonVisible = true;
                    LeftButtonText = _resourceInstance.GetString("Back.Content"); ;
                    MiddleButtonVisible = false;
                    RightButtonVisible = true;
                    RightButtonText = _resourceInstance.GetString("ConnectPrinterBtn.Content");
                    connectionUsbViewController.SelectedDevice = SelectedDevice;

                    if (OobeTestMode && OobeViewMode)
                    {
                        OobeCommandArgs.OobeSetupHelper.CurrentDevice = SelectedDevice.Device.DeviceModel;
                    }

                    DisplaySubview(connectionUsbViewController, command, ContentView);

                    break;

                case PageId.ConnectionTempUsb:
                    var connectionTempUsbStoryboard = NSStoryboard.FromName("ManualPrinterSetup", NSBundle.MainBundle);
                    // Same button layout as ConnectionUsb.
                    var connectionTempUsbViewController =
                        (ConnectionTempUsbViewController)connectionTempUsbStoryboard.InstantiateControllerWithIdentifier("ConnectionTempUsbViewID");

                    connectionTempUsbViewController.Wizard = this;

                    LeftButtonVisible = true;
                    LeftButtonText = _resourceInstance.GetString("Back.Content");
                    MiddleButtonVisible = false;
                    RightButtonVisible = true;
                    RightButtonText = _resourceInstance.GetString("ConnectPrinterBtn.Content");
                    connectionTempUsbViewController.SelectedDevice = SelectedDevice;

                    if (OobeTestMode && OobeViewMode)
                    {
                        OobeCommandArgs.OobeSetupHelper.CurrentDevice = SelectedDevice.Device.DeviceModel;
                    }

                    DisplaySubview(connectionTempUsbViewController, command, ContentView);

                    break;
                #endregion ManualPrinterSetup Usecase

                //This case handles showing Check printer is lit view (ManualPrinterSetup)
                case PageId.CheckPrinterLights:
                    var waitForPrinterStoryboard = NSStoryboard.FromName("ManualPrinterSetup", NSBundle.MainBundle);
                    // Loaded from the ManualPrinterSetup storyboard, but the button layout matches
                    // the ConnectClient pages: all hidden, with the cancel and continue captions
                    // prepared.
                    var check2CheckPBeforeContinueController
                        = (WaitForPrinterViewController)waitForPrinterStoryboard
                        .InstantiateControllerWithIdentifier("WaitForPrinterID");

                    check2CheckPBeforeContinueController.Wizard = this;


                    LeftButtonVisible = false;
                    LeftButtonText = _cancelText;
                    MiddleButtonVisible = false;
                    RightButtonVisible = false;
                    RightButtonText = _continueText;
                    check2CheckPBeforeContinueController.SelectedDevice = SelectedDevice;

                    DisplaySubview(check2CheckPBeforeContinueController, command, ContentView);

                    break;

                // This case handles showing HPC: OWS-Wow=print: FTUE-No OWS-accounts-show user OOBE onboarding view
                // (isoFreeJourney)
                case PageId.OwsWowPrintUserOnboarding:
                    var owsWowPrintUserOnboardingstb = NSStoryboard.FromName("HpcOwsWowPrint", NSBundle.MainBundle);
                    // The onboarding and StartOws pages pass the superview of the wizard view as
                    // host instead of ContentView, so their content is placed outside the wizard's
                    // content area.
                    var owsWowPrintUserOnboardingVC = (UserOnboardingViewController)owsWowPrintUserOnboardingstb
                        .InstantiateControllerWithIdentifier("UserOnboardingID");

                    owsWowPrintUserOnboardingVC.Wizard = this;

                    LeftButtonVisible = false;
                    LeftButtonText = _cancelText;
                    MiddleButtonVisible = false;
                    RightButtonVisible = false;
                    RightButtonText = _continueText;
                    owsWowPrintUserOnboardingVC.SelectedDevice = SelectedDevice;

                    if (OobeTestMode && OobeViewMode)
                    {
                        OobeCommandArgs.OobeSetupHelper.CurrentDevice = SelectedDevice.Device.DeviceModel;
                    }

                    DisplaySubview(owsWowPrintUserOnboardingVC, command, base.View.Superview);

                    break;

                // This case handles showing HPC: OWS-Wow=print: Start OWS (isoFreeJourney)
                case PageId.OwsWowPrintStartOws:
                    var owsWowPrintStartOwsStoryboard = NSStoryboard.FromName("HpcOwsWowPrint", NSBundle.MainBundle);
                    // StartOws is the only page on which ShellTitleBar_DisableNavigationEvent
                    // acts, emptying and restoring the toolbar.
                    var owsWowPrintStartOwsVC = (StartOwsViewController)owsWowPrintStartOwsStoryboard
                        .InstantiateControllerWithIdentifier("StartOwsID");

                    owsWowPrintStartOwsVC.Wizard = this;

                    LeftButtonVisible = false;
                    LeftButtonText = _cancelText;
                    MiddleButtonVisible = false;
                    RightButtonVisible = false;
                    RightButtonText = _continueText;
                    owsWowPrintStartOwsVC.SelectedDevice = SelectedDevice;

                    if (OobeTestMode && OobeViewMode)
                    {
                        OobeCommandArgs.OobeSetupHelper.CurrentDevice = SelectedDevice.Device.DeviceModel;
                    }

                    DisplaySubview(owsWowPrintStartOwsVC, command, base.View.Superview);

                    break;

                // This case handles showing HPC: OWS-Wow=print: FTUE-No OWS-accounts/invite user to create/sign-in
                // (isoFreeJourney)
                case PageId.OwsWowPrintOwsDone:
                    // Logs through the LogHelper property, where other places use the _logHelper
                    // field. Both calls are null-conditional, so a missing logger skips the log
                    // line.
                    LogHelper?.LogInfo(LogLevel.DBG, "WizardViewController : OWSDone showing...", false);

                    var owsWowPrintOwsDoneStoryboard = NSStoryboard.FromName("HpcOwsWowPrint", NSBundle.MainBundle);
                    var owsWowPrintOwsDoneVC = (OwsDoneViewController)owsWowPrintOwsDoneStoryboard
                        .InstantiateControllerWithIdentifier("OwsDoneID");

                    owsWowPrintOwsDoneVC.Wizard = this;

                    LeftButtonVisible = false;
                    LeftButtonText = _cancelText;
                    MiddleButtonVisible = false;
                    RightButtonVisible = false;
                    RightButtonText = _continueText;
                    owsWowPrintOwsDoneVC.SelectedDevice = SelectedDevice;

                    if (OobeTestMode && OobeViewMode)
                    {
                        OobeCommandArgs.OobeSetupHelper.CurrentDevice = SelectedDevice.Device.DeviceModel;
                    }

                    DisplaySubview(owsWowPrintOwsDoneVC, command, ContentView);

                    break;

                // This case handles showing HPC: OWS-Wow=print: Congratulate User/Setup done! (setupComponent that is )
                // (isoFreeJourney)
                case PageId.OwsWowPrintOobeCongratulations:
                    var owsWowPrintOobeCongratulationsStoryboard = NSStoryboard.FromName("HpcOwsWowPrint", NSBundle.MainBundle);
                    var owsWowPrintOobeCongratulationsVC = (OobeCongratsViewController)owsWowPrintOobeCongratulationsStoryboard
                        .InstantiateControllerWithIdentifier("SetupCompleteID");

                    owsWowPrintOobeCongratulationsVC.Wizard = this;
                    // The only case that shows the hyperlink button, with the skip-printing
                    // caption. Its clicks arrive through HyperLinkMiddleButtonClickEvent.
                    HyperLinkMiddleButtonVisible = true;
                    HyperlinkMiddleButtonText = _skipPrintText;

                    LeftButtonVisible = false;
                    MiddleButtonVisible = false;
                    RightButtonVisible = true;
                    RightButtonText = _continueText;

                    if (SelectedDevice != null)
                    {
                        owsWowPrintOobeCongratulationsVC.SelectedDevice = SelectedDevice;
                    }
                    else
                    {
                        // With no selected device, a DeviceModel is built from the helper's
                        // CurrentDevice in the same way RaiseDeviceSelected builds one. If both
                        // are null, the controller receives no device.
                        var device = OobeCommandArgs?.OobeSetupHelper?.CurrentDevice;
                        if (device != null)
                        {
                            var deviceVm = new DeviceVm(device, _deviceManager);
                            deviceVm?.Initialize();
                            var deviceModel = new DeviceModel(deviceVm);
                            owsWowPrintOobeCongratulationsVC.SelectedDevice = deviceModel;
                        }
                    }

                    if (OobeTestMode && OobeViewMode)
                    {
                        OobeCommandArgs.OobeSetupHelper.CurrentDevice = SelectedDevice.Device.DeviceModel;
                    }

                    DisplaySubview(owsWowPrintOobeCongratulationsVC, command, ContentView);

                    break;

                // This case handles showing HPC: OWS-Wow=print: Manual install help (setupComponent that is ) (isoFreeJourney)
                case PageId.OwsWowPrintOobeManualInstall:
                    var owsmanualinstallViewBoard = NSStoryboard.FromName("HpcOwsWowPrint", NSBundle.MainBundle);
                    var owsmanualinstallViewController = (OobeManualInstallViewController)owsmanualinstallViewBoard
                        .InstantiateControllerWithIdentifier("ManualInstallID");

                    owsmanualinstallViewController.Wizard = this;

                    LeftButtonVisible = false;
                    MiddleButtonVisible = true;
                    RightButtonVisible = true;
                    // The right button starts disabled with the middle button visible. Captions
                    // and the device are set only when the current ViewType is not already this
                    // page, so navigating to it again keeps the earlier captions and leaves the
                    // new controller without a device.
                    WizardRightButton.Enabled = false;

                    if (ViewType != PageId.OwsWowPrintOobeManualInstall)
                    {
                        MiddleButtonText = _resourceInstance.GetString("PrintersAndScannersBtn");
                        RightButtonText = _resourceInstance.GetString("Continue.Content"); ;
                        owsmanualinstallViewController.SelectedDevice = SelectedDevice;

                        if (OobeTestMode && OobeViewMode)
                        {
                            OobeCommandArgs.OobeSetupHelper.CurrentDevice = SelectedDevice.Device.DeviceModel;
                        }
                    }

                    DisplaySubview(owsmanualinstallViewController, command, ContentView);

                    break;

                // This case handles showing returning youser complete Overlay view (isoFreeJourney)
                case PageId.Invite:

                    var InviteToPrintViewBoard = NSStoryboard.FromName("HpcOwsWowPrint", NSBundle.MainBundle);
                    // The invite page changes no buttons. It keeps the reset values from the top
                    // of the method (all three visible and enabled) and the previous captions. It
                    // also receives CurrentOobeVm.
                    var inviteToPrintView = (OobeInviteToPrintViewController)InviteToPrintViewBoard.InstantiateControllerWithIdentifier("OobeInviteId");
                    inviteToPrintView.Wizard = this;
                    inviteToPrintView.CurrentOobeVm = this.CurrentOobeVm;
                    DisplaySubview(inviteToPrintView, command, ContentView);


                    break;

                // Windows wifi password error null page
                case PageId.WPAConnectionError:

                    var wpaErrorBoard = NSStoryboard.FromName("ConnectClient", NSBundle.MainBundle);
                    // The Wi-Fi password error page hides all three buttons and receives no
                    // device.
                    var wpaErrorView = (WPAErrorViewController)wpaErrorBoard.InstantiateControllerWithIdentifier("WPAErrorViewID");
                    wpaErrorView.Wizard = this;
                    LeftButtonVisible = false;
                    MiddleButtonVisible = false;
                    RightButtonVisible = false;
                    DisplaySubview(wpaErrorView, command, ContentView);

                    break;

                case PageId.UsbToWifiRecommend:
                    // The UsbSetupOfWifi storyboard supplies this case and the ones that follow
                    // it. Recommend shows only the right continue button.
                    var usbToWifiRecommendstoryBoard = NSStoryboard.FromName("UsbSetupOfWifi", NSBundle.MainBundle);
                    var usbToWifiRecommendVC = (USBToWifiRecommendViewController)
                        usbToWifiRecommendstoryBoard.InstantiateControllerWithIdentifier("USBToWifiRecommendID");

                    usbToWifiRecommendVC.Wizard = this;


                    LeftButtonVisible = false;
                    LeftButtonText = _cancelText;
                    MiddleButtonVisible = false;
                    RightButtonVisible = true;
                    RightButtonText = _continueText;
                    usbToWifiRecommendVC.SelectedDevice = SelectedDevice;

                    if (OobeTestMode && OobeViewMode)
                    {
                        OobeCommandArgs.OobeSetupHelper.CurrentDevice = SelectedDevice.Device.DeviceModel;
                    }

                    DisplaySubview(usbToWifiRecommendVC, command, ContentView);

                    break;

                case PageId.UsbToWifiForceUsbToNetwork:
                    // The forced USB-to-network page keeps the right continue button visible,
                    // while the flexible variants below hide it.
                    var forceUsbToNetworkstoryBoard = NSStoryboard.FromName("UsbSetupOfWifi", NSBundle.MainBundle);
                    var forceUsbToNetworkVC = (ForceUsbToNetworkViewController)forceUsbToNetworkstoryBoard.
                    InstantiateControllerWithIdentifier("ForceUsbToNetworkID");

                    forceUsbToNetworkVC.Wizard = this;

                    LeftButtonVisible = false;
                    LeftButtonText = _cancelText;
                    MiddleButtonVisible = false;
                    RightButtonVisible = true;
                    RightButtonText = _continueText;
                    forceUsbToNetworkVC.SelectedDevice = SelectedDevice;
                    if (OobeTestMode && OobeViewMode)
                    {
                        OobeCommandArgs.OobeSetupHelper.CurrentDevice = SelectedDevice.Device.DeviceModel;
                    }

                    DisplaySubview(forceUsbToNetworkVC, command, ContentView);

                    break;

                case PageId.UsbToWifiFlexUsbToNetwork:
                    var flexUsbToNetworkstoryBoard = NSStoryboard.FromName("UsbSetupOfWifi", NSBundle.MainBundle);
                    // The flexible USB-to-network page hides all buttons, unlike the forced
                    // variant above.
                    var flexUsbToNetworkVC = (FlexUsbToNetworkViewController)flexUsbToNetworkstoryBoard.
                    InstantiateControllerWithIdentifier("FlexUsbToNetworkID");

                    flexUsbToNetworkVC.Wizard = this;

                    LeftButtonVisible = false;
                    LeftButtonText = _cancelText;
                    MiddleButtonVisible = false;
                    RightButtonVisible = false;
                    RightButtonText = _continueText;
                    flexUsbToNetworkVC.SelectedDevice = SelectedDevice;
                    if (OobeTestMode && OobeViewMode)
                    {
                        OobeCommandArgs.OobeSetupHelper.CurrentDevice = SelectedDevice.Device.DeviceModel;
                    }

                    DisplaySubview(flexUsbToNetworkVC, command, ContentView);

                    break;

                case PageId.UsbToWifiFlexUsbToEthernet:
                    // Same layout as the flexible network page: all buttons hidden, captions
                    // prepared.
                    var flexUsbToEthernetstoryBoard = NSStoryboard.FromName("UsbSetupOfWifi", NSBundle.MainBundle);
                    var flexUsbToEthernetVC = (FlexUsbToEthernetViewController)flexUsbToEthernetstoryBoard.
                    InstantiateControllerWithIdentifier("FlexUsbToEthernetID");

                    flexUsbToEthernetVC.Wizard = this;

                    LeftButtonVisible = false;
                    LeftButtonText = _cancelText;
                    MiddleButtonVisible = false;
                    RightButtonVisible = false;
                    RightButtonText = _continueText;
                    flexUsbToEthernetVC.SelectedDevice = SelectedDevice;
                    if (OobeTestMode && OobeViewMode)
                    {
                        OobeCommandArgs.OobeSetupHelper.CurrentDevice = SelectedDevice.Device.DeviceModel;
                    }

                    DisplaySubview(flexUsbToEthernetVC, command, ContentView);

                    break;

                case PageId.UsbToWifiSoftLanding:
                    // The soft-landing page shows the right continue button.
                    var usbSoftLandingstoryBoard = NSStoryboard.FromName("UsbSetupOfWifi", NSBundle.MainBundle);
                    var usbSoftLandingVC = (UsbSoftLandingViewController)usbSoftLandingstoryBoard.
                    InstantiateControllerWithIdentifier("UsbSoftLandingID");

                    usbSoftLandingVC.Wizard = this;

                    LeftButtonVisible = false;
                    LeftButtonText = _cancelText;
                    MiddleButtonVisible = false;
                    RightButtonVisible = true;
                    RightButtonText = _continueText;
                    usbSoftLandingVC.SelectedDevice = SelectedDevice;
                    if (OobeTestMode && OobeViewMode)
                    {
                        OobeCommandArgs.OobeSetupHelper.CurrentDevice = SelectedDevice.Device.DeviceModel;
                    }

                    DisplaySubview(usbSoftLandingVC, command, ContentView);

                    break;

                case PageId.UsbToWifiSelectWifiNetwork:

                    var selectWifiNetworkViewBoard = NSStoryboard.FromName("UsbSetupOfWifi", NSBundle.MainBundle);

                    // The Wi-Fi network list hides all buttons.
                    var selectWifiNetworkViewController =
                    (UsbSowSelectWifiNetworkViewController)selectWifiNetworkViewBoard.InstantiateControllerWithIdentifier("SelectWifiNetworkID");

                    selectWifiNetworkViewController.Wizard = this;

                    LeftButtonVisible = false;
                    LeftButtonText = _cancelText;
                    MiddleButtonVisible = false;
                    RightButtonVisible = false;
                    RightButtonText = _continueText;
                    selectWifiNetworkViewController.SelectedDevice = SelectedDevice;

                    if (OobeTestMode && OobeViewMode)
                    {
                        OobeCommandArgs.OobeSetupHelper.CurrentDevice = SelectedDevice.Device.DeviceModel;
                    }

                    DisplaySubview(selectWifiNetworkViewController, command, ContentView);

                    break;

                case PageId.UsbToWifiUnplugTheDevice:

                    var unplugUsbCableStoryBoard = NSStoryboard.FromName("UsbSetupOfWifi", NSBundle.MainBundle);
                    var unplugUsbCableVC =
                         (UnplugUSBCableViewController)unplugUsbCableStoryBoard.
                         InstantiateControllerWithIdentifier("UnplugUSBCableID");

                    unplugUsbCableVC.Wizard = this;

                    LeftButtonVisible = false;
                    LeftButtonText = _cancelText;
                    MiddleButtonVisible = false;
                    RightButtonVisible = false;
                    RightButtonText = _continueText;
                    unplugUsbCableVC.SelectedDevice = SelectedDevice;
                    if (OobeTestMode && OobeViewMode)
                    {
                        // The unplug and remove-instance pages write the test-mode device into
                        // PreviousDevice instead of CurrentDevice.
                        OobeCommandArgs.OobeSetupHelper.PreviousDevice = SelectedDevice.Device.DeviceModel;
                    }
                    DisplaySubview(unplugUsbCableVC, command, ContentView);
                    break;

                case PageId.UsbToWifiRemoveDeviceInstance:
                    var removeUSBInstanceStoryBoard = NSStoryboard.FromName("UsbSetupOfWifi", NSBundle.MainBundle);
                    var removeUsbInstanceVC =
                    (RemoveUsbInstanceViewController)removeUSBInstanceStoryBoard
                    .InstantiateControllerWithIdentifier("RemoveUsbInstanceID");

                    removeUsbInstanceVC.Wizard = this;
                    LeftButtonVisible = false;
                    MiddleButtonVisible = true;
                    RightButtonVisible = true;
                    RightButtonText = _continueText;
                    // The middle button is shown here with the printers-and-scanners caption, next
                    // to a right continue button.
                    MiddleButtonText = _resourceInstance.GetString("PrintersAndScannersBtn");
                    removeUsbInstanceVC.SelectedDevice = SelectedDevice;

                    if (OobeTestMode && OobeViewMode)
                    {
                        OobeCommandArgs.OobeSetupHelper.PreviousDevice = SelectedDevice.Device.DeviceModel;
                    }
                    DisplaySubview(removeUsbInstanceVC, command, ContentView);
                    break;

                // Used by Invite
                case PageId.PrinterReady:
                    // No view is shown. Because pushes happen after the switch, Peek still returns
                    // the page that was on screen before. Example: TurnOnPrinter on top becomes
                    // MacOobeLastPageID, then the request is raised outward and PrinterReady is
                    // pushed.
                    OobeExtCommandEventArgs commandEventargs = navigationCommandArgs.Arg as OobeExtCommandEventArgs;
                    if (commandEventargs != null)
                    {
                        commandEventargs.MacOobeLastPageID = (PageId)_backStack.Peek();
                    }
                    RaiseNavigationCommandEvent(command, navigationCommandArgs);
                    break;
                case PageId.NetworkSummary:
                    // The SmbOnboarding storyboard supplies this case and most of the following
                    // ones. NetworkSummary hides all buttons but prepares an edit-proxy caption
                    // for the middle one.
                    var stbNetworkSummary = NSStoryboard.FromName("SmbOnboarding", NSBundle.MainBundle);
                    var networkSummaryVC = (NetworkSummaryViewController)stbNetworkSummary
                        .InstantiateControllerWithIdentifier("NetworkSummaryID");

                    networkSummaryVC.Wizard = this;

                    LeftButtonVisible = false;
                    LeftButtonText = _cancelText;
                    MiddleButtonVisible = false;
                    MiddleButtonText = _resourceInstance.GetString("EditProxyButton.Content");
                    RightButtonVisible = false;
                    RightButtonText = _continueText;

                    networkSummaryVC.SelectedDevice = SelectedDevice;

                    if (OobeTestMode && OobeViewMode)
                    {
                        OobeCommandArgs.OobeSetupHelper.CurrentDevice = SelectedDevice.Device.DeviceModel;
                    }

                    DisplaySubview(networkSummaryVC, command, ContentView);
                    break;

                case PageId.ChoiceScreen:
                    // ChoiceScreen hides all buttons and prepares a learn-more caption for the
                    // middle button.
                    var stbChoiceScreen = NSStoryboard.FromName("SmbOnboarding", NSBundle.MainBundle);
                    var choiceScreenVC = (ChoiceScreenViewController)stbChoiceScreen
                        .InstantiateControllerWithIdentifier("ChoiceScreenID");

                    choiceScreenVC.Wizard = this;

                    LeftButtonVisible = false;
                    LeftButtonText = _cancelText;
                    MiddleButtonVisible = false;
                    MiddleButtonText = _resourceInstance.GetString("LearnMore.Content");
                    RightButtonVisible = false;
                    RightButtonText = _continueText;

                    choiceScreenVC.SelectedDevice = SelectedDevice;

                    if (OobeTestMode && OobeViewMode)
                    {
                        OobeCommandArgs.OobeSetupHelper.CurrentDevice = SelectedDevice.Device.DeviceModel;
                    }

                    DisplaySubview(choiceScreenVC, command, ContentView);
                    break;

                case PageId.OobeOfflineAlert:
                    // Middle and right visibility are not assigned, so both stay visible from the
                    // reset, with learn-more and connect captions. Only the left button is hidden.
                    var connectToInternetViewController = (ConnectToInternetViewController)NSStoryboard.FromName("SmbOnboarding", NSBundle.MainBundle)
                        .InstantiateControllerWithIdentifier("ConnectToInternetID");

                    connectToInternetViewController.Wizard = this;

                    LeftButtonVisible = false;
                    MiddleButtonText = _resourceInstance.GetString("LearnMore.Content");
                    RightButtonText = _connectText;
                    connectToInternetViewController.SelectedDevice = SelectedDevice;

                    DisplaySubview(connectToInternetViewController, command, ContentView);
                    break;

                case PageId.NetworkDiagnostics:
                    // The right button stays visible from the reset and gets the exit caption.
                    // Left and middle are hidden.
                    var internetConnectionCheckViewController = (InternetConnectionCheckViewController)NSStoryboard.FromName("SmbOnboarding", NSBundle.MainBundle)
                        .InstantiateControllerWithIdentifier("InternetConnectionCheckID");

                    internetConnectionCheckViewController.Wizard = this;

                    LeftButtonVisible = false;
                    MiddleButtonVisible = false;
                    RightButtonText = _resourceInstance.GetString("ExitButton.Content");
                    internetConnectionCheckViewController.SelectedDevice = SelectedDevice;

                    DisplaySubview(internetConnectionCheckViewController, command, ContentView);
                    break;

                case PageId.SetRegionLanguage:
                    // The right continue button is visible but starts disabled.
                    var setRegionLanguageViewBoard = NSStoryboard.FromName("SmbOnboarding", NSBundle.MainBundle);

                    var setRegionLanguageViewController =
                    (SetRegionLanguageViewController)setRegionLanguageViewBoard.InstantiateControllerWithIdentifier("SetRegionLanguageID");

                    setRegionLanguageViewController.Wizard = this;

                    LeftButtonVisible = false;
                    LeftButtonText = _cancelText;
                    MiddleButtonVisible = false;
                    WizardRightButton.Enabled = false;
                    RightButtonVisible = true;
                    RightButtonText = _continueText;

                    setRegionLanguageViewController.SelectedDevice = SelectedDevice;

                    if (OobeTestMode && OobeViewMode)
                    {
                        OobeCommandArgs.OobeSetupHelper.CurrentDevice = SelectedDevice.Device.DeviceModel;
                    }

                    DisplaySubview(setRegionLanguageViewController, command, ContentView);

                    break;

                // Nothing is shown or pushed. InvokeOnMainThread runs the async lambda, which
                // returns at its first await, so this method finishes before the alert closes.
                // Home is requested only after the alert is dismissed, whichever button closed it.
                case PageId.BackToMainScreen:
                    //Just navigate from here to Main screen with an alert view
                    InvokeOnMainThread(async () =>
                    {
                        string displayText = _resourceInstance.GetString("OfflinePrinter.Text");
                        string message = _resourceInstance.GetString("ContinueToRestart.Text");

                        AlertArguments args = new AlertArguments(AlertStyle.Warning, displayText, message);
                        // The alert has a single primary continue button with result value 1. Its
                        // value is not inspected.
                        args.AddButton(AlertButtonStyle.Primary, _resourceInstance.GetString("Continue.Content"), 1, true, true);

                        await DisplayAlert(args);

                        RaiseNavigationCommandEvent(PageId.Home);
                    });

                    addToBackStack = false;
                    break;

                case PageId.ProxyServerSetup:
                    // The proxy page uses the right button for Back rather than continue. The left
                    // and middle buttons are hidden.
                    var proxyStoryboard = NSStoryboard.FromName("SmbOnboarding", NSBundle.MainBundle);
                    var proxyViewController = (ProxySetupViewController)proxyStoryboard.InstantiateControllerWithIdentifier("ProxySetupID");

                    proxyViewController.Wizard = this;

                    LeftButtonVisible = false;
                    LeftButtonText = _cancelText;
                    MiddleButtonVisible = false;
                    RightButtonVisible = true;
                    RightButtonText = _resourceInstance.GetString("Back.Content");

                    proxyViewController.SelectedDevice = SelectedDevice;

                    if (OobeTestMode && OobeViewMode)
                    {
                        OobeCommandArgs.OobeSetupHelper.CurrentDevice = SelectedDevice.Device.DeviceModel;
                    }

                    DisplaySubview(proxyViewController, command, ContentView);
                    break;

                case PageId.UpdateSecurity:
                    // The right button carries the enable caption for the security setting.
                    var updateSecurityStoryboard = NSStoryboard.FromName("SmbOnboarding", NSBundle.MainBundle);
                    var updateSecurityViewController = (UpdateSecurityViewController)updateSecurityStoryboard.InstantiateControllerWithIdentifier("UpdateSecurityID");

                    updateSecurityViewController.Wizard = this;

                    LeftButtonVisible = false;
                    LeftButtonText = _cancelText;
                    MiddleButtonVisible = false;
                    RightButtonVisible = true;
                    RightButtonText = _resourceInstance.GetString("Enable.Content");

                    updateSecurityViewController.SelectedDevice = SelectedDevice;

                    if (OobeTestMode && OobeViewMode)
                    {
                        OobeCommandArgs.OobeSetupHelper.CurrentDevice = SelectedDevice.Device.DeviceModel;
                    }

                    DisplaySubview(updateSecurityViewController, command, ContentView);
                    break;

                case PageId.AfuSetting:
                    // The right continue button is visible but starts disabled.
                    var afuOptInBoard = NSStoryboard.FromName("SmbOnboarding", NSBundle.MainBundle);
                    var afuOptinViewController = (AfuOptinViewController)afuOptInBoard.
                    InstantiateControllerWithIdentifier("AfuOptinID");

                    afuOptinViewController.Wizard = this;

                    LeftButtonVisible = false;
                    LeftButtonText = _cancelText;
                    MiddleButtonVisible = false;
                    WizardRightButton.Enabled = false;
                    RightButtonVisible = true;
                    RightButtonText = _continueText;

                    afuOptinViewController.SelectedDevice = SelectedDevice;

                    if (OobeTestMode && OobeViewMode)
                    {
                        OobeCommandArgs.OobeSetupHelper.CurrentDevice = SelectedDevice.Device.DeviceModel;
                    }
                    DisplaySubview(afuOptinViewController, command, ContentView);
                    break;

                case PageId.FirmwareUpdateSetting:
                    // The firmware update page hides all buttons.
                    var firmwareUpdateStoryboard = NSStoryboard.FromName("SmbOnboarding", NSBundle.MainBundle);
                    var firmwareUpdateViewController = (FirmwareUpdateViewController)firmwareUpdateStoryboard.InstantiateControllerWithIdentifier("FirmwareUpdateID");

                    firmwareUpdateViewController.Wizard = this;

                    LeftButtonVisible = false;
                    LeftButtonText = _cancelText;
                    MiddleButtonVisible = false;
                    RightButtonVisible = false;
                    RightButtonText = _continueText;

                    firmwareUpdateViewController.SelectedDevice = SelectedDevice;

                    if (OobeTestMode && OobeViewMode)
                    {
                        OobeCommandArgs.OobeSetupHelper.CurrentDevice = SelectedDevice.Device.DeviceModel;
                    }
                    DisplaySubview(firmwareUpdateViewController, command, ContentView);
                    break;

                case PageId.PairPrinter:
                    // All captions are cleared to empty strings and all buttons hidden, so no
                    // caption from a previous page remains.
                    var pairingStoryboard = NSStoryboard.FromName("SmbOnboarding", NSBundle.MainBundle);
                    var pairingViewController = (PairingViewController)pairingStoryboard.InstantiateControllerWithIdentifier("PairingID");

                    pairingViewController.Wizard = this;

                    LeftButtonVisible = false;
                    LeftButtonText = string.Empty;
                    MiddleButtonVisible = false;
                    MiddleButtonText = string.Empty;
                    RightButtonVisible = false;
                    RightButtonText = string.Empty;

                    pairingViewController.SelectedDevice = SelectedDevice;

                    if (OobeTestMode && OobeViewMode)
                    {
                        OobeCommandArgs.OobeSetupHelper.CurrentDevice = SelectedDevice.Device.DeviceModel;
                    }
                    DisplaySubview(pairingViewController, command, ContentView);
                    break;

                case PageId.InstallPrinterDriver:
                    var installPrinterDriverStoryboard = NSStoryboard.FromName("SmbOnboarding", NSBundle.MainBundle);
                    // The middle button installs and the right button exits. Both are visible.
                    var installPrinterDriverViewController = (InstallPrinterViewController)installPrinterDriverStoryboard.InstantiateControllerWithIdentifier("InstallPrinterID");

                    installPrinterDriverViewController.Wizard = this;

                    LeftButtonVisible = false;
                    LeftButtonText = _cancelText;
                    MiddleButtonVisible = true;
                    MiddleButtonText = _resourceInstance.GetString("Install.Content");
                    RightButtonVisible = true;
                    RightButtonText = _resourceInstance.GetString("ExitButton.Content");

                    installPrinterDriverViewController.SelectedDevice = SelectedDevice;

                    if (OobeTestMode && OobeViewMode)
                    {
                        OobeCommandArgs.OobeSetupHelper.CurrentDevice = SelectedDevice.Device.DeviceModel;
                    }
                    DisplaySubview(installPrinterDriverViewController, command, ContentView);
                    break;

                case PageId.SmartAppDownload:
                    var smartAppDownloadStoryboard = NSStoryboard.FromName("SmbOnboarding", NSBundle.MainBundle);
                    // The right button is hidden and its caption left unchanged. The middle
                    // caption is cleared.
                    var smartAppDownloadViewController = (SmartAppDownloadViewController)smartAppDownloadStoryboard.InstantiateControllerWithIdentifier("SmartAppDownloadID");

                    smartAppDownloadViewController.Wizard = this;

                    LeftButtonVisible = false;
                    LeftButtonText = _cancelText;
                    MiddleButtonVisible = false;
                    MiddleButtonText = string.Empty;
                    RightButtonVisible = false;

                    smartAppDownloadViewController.SelectedDevice = SelectedDevice;

                    if (OobeTestMode && OobeViewMode)
                    {
                        OobeCommandArgs.OobeSetupHelper.CurrentDevice = SelectedDevice.Device.DeviceModel;
                    }
                    DisplaySubview(smartAppDownloadViewController, command, ContentView);
                    break;

                case PageId.CloseApp:
                    var closeAppStoryboard = NSStoryboard.FromName("SmbOnboarding", NSBundle.MainBundle);
                    // Same layout as SmartAppDownload.
                    var closeAppViewController = (CloseAppViewController)closeAppStoryboard.InstantiateControllerWithIdentifier("CloseAppID");

                    closeAppViewController.Wizard = this;

                    LeftButtonVisible = false;
                    LeftButtonText = _cancelText;
                    MiddleButtonVisible = false;
                    MiddleButtonText = string.Empty;
                    RightButtonVisible = false;

                    closeAppViewController.SelectedDevice = SelectedDevice;

                    if (OobeTestMode && OobeViewMode)
                    {
                        OobeCommandArgs.OobeSetupHelper.CurrentDevice = SelectedDevice.Device.DeviceModel;
                    }
                    DisplaySubview(closeAppViewController, command, ContentView);
                    break;

                case PageId.LaunchSmart:
                    var launchSmartStoryboard = NSStoryboard.FromName("SmbOnboarding", NSBundle.MainBundle);
                    // Only the right button is visible, with the close caption.
                    var launchSmartViewController = (LaunchSmartViewController)launchSmartStoryboard.InstantiateControllerWithIdentifier("LaunchSmartID");

                    launchSmartViewController.Wizard = this;

                    LeftButtonVisible = false;
                    LeftButtonText = _cancelText;
                    MiddleButtonVisible = false;
                    MiddleButtonText = string.Empty;
                    RightButtonVisible = true;
                    RightButtonText = _resourceInstance.GetString("CloseBtn.Content");

                    launchSmartViewController.SelectedDevice = SelectedDevice;

                    if (OobeTestMode && OobeViewMode)
                    {
                        OobeCommandArgs.OobeSetupHelper.CurrentDevice = SelectedDevice.Device.DeviceModel;
                    }
                    DisplaySubview(launchSmartViewController, command, ContentView);
                    break;

                // Any page id without its own case, including Home, is raised to the outer
                // navigation and not pushed on the back stack.
                default:
                    // If returning to the Main Page, ...
                    if (command == PageId.Home)
                    {
                        System.Console.WriteLine("Navigating from the OOBE wizard to Main.");

                        try
                        {
                            // Detaches the current page view before leaving for the main view. Any
                            // exception is logged and swallowed, so the Home handling below still
                            // runs.
                            if (Subview.Superview != null)
                            {
                                Subview?.RemoveFromSuperview();
                            }
                        }
                        catch (Exception ex)
                        {
                            _logHelper?.LogException("OobeWizardViewController", ex, false);
                        }

                        // This is being Launched from SmartApp when using OOBE
                        if (OobeCommandArgs.OobeSetupHelper.CurrentState == OobeProgressStates.Restarting &&
                            OobeCommandArgs.OobeSetupHelper.LaunchContext != null &&
                            OobeCommandArgs.OobeSetupHelper.LaunchContext.Equals(OobeLaunchFrom.SmartApp))
                        {
                            // When the setup helper is restarting and was launched from
                            // OobeLaunchFrom.SmartApp, the wizard raises DeviceSelected for the
                            // helper's current device instead of going Home.
                            var selectedDevice = OobeCommandArgs.OobeSetupHelper.CurrentDevice;                            
                            // RaiseDeviceSelected does nothing for a null device, so in that case
                            // no event fires and no Home navigation is raised either.
                            RaiseDeviceSelected(selectedDevice);
                        }
                        else
                        {
                            // Presumably means that we are returning to the Main Page
                            RaiseNavigationCommandEvent(command);
                        }
                    }
                    else
                    {
                        // Raise the Navigation Event (likely to move to a "static" page)...
                        RaiseNavigationCommandEvent(command);
                    }

                    // Leaving the wizard adds no back-stack entry, so a later Back inside the
                    // wizard cannot return to Home or to another static page.
                    addToBackStack = false;

                    break;
            }

            if (addToBackStack)
            {
                // The push happens after the page was shown. A case that reads the stack during
                // the switch, such as PrinterReady, therefore still sees the previous page on top.
                _backStack.Push(command); 
            }

        }

        /// <summary>
        /// An async void method: callers cannot await it or catch its exceptions. With a null vm,
        /// as from HomeButtonHandled, the device counts as not connected.
        /// OobeCommandArgs.LaunchFrom must be non-null; CreateOobeCommandEventArgs sets it to an
        /// empty string.
        /// </summary>
        public async void DisplayCancelConfirmation(CancelPageViewModel vm)
        {
            bool isConnected = false;
            bool IsConnectedAndAssociated = false;
            bool isYeti = false;
            bool IsPrinterInstallCrated = false;

            if (vm != null)
            {
                isConnected = vm.IsDeviceConnected;
                IsConnectedAndAssociated = vm.IsDeviceConnectedAndAssociated;
            }
            // This flag is to exit the Oobe Wizard flow and launch from Smart Start Printer Setup or Programmatic Oobe
            if (OobeCommandArgs.LaunchFrom.Equals(OobeLaunchFrom.UseThisPrinter.ToString()))
            {
                // When LaunchFrom equals the UseThisPrinter name (a string compared with the
                // enum's ToString), the wizard leaves straight for Home without asking.
                RaiseNavigationCommandEvent(PageId.Home);
            }
            else
            {
                // A connected device gets a confirmation text about unfinished setup. A device
                // that is not connected gets the not-connected text. Both go through
                // DisplayCancelConfirmationModal.
                if (isConnected)
                {
                    if (isYeti)
                    {
                        await DisplayYetiConfirmationModal();
                    }
                    else
                    {
                        string confirmCancelText;
                        if (IsConnectedAndAssociated || !IsPrinterInstallCrated)
                        {
                            confirmCancelText = _resourceInstance.GetString("CancelNotCompleteNewDescLine2.Text");
                        }
                        else
                        {
                            confirmCancelText = _resourceInstance.GetString("CancelNotCompleteDescLine1.Text")
                                + Environment.NewLine + Environment.NewLine
                                + _resourceInstance.GetString("CancelNotCompleteDescLine2.Text");
                        }

                        await DisplayCancelConfirmationModal(vm, confirmCancelText, IsPrinterInstallCrated);
                    }
                }
                else
                {
                    ResourceModule.GetRegisteredInstance(ResourceModuleId.CommonUi);
                    string confirmCancelText = _resourceInstance.GetString("CancelNotConnectedDescLine1.Text");

                    await DisplayCancelConfirmationModal(vm, confirmCancelText, IsPrinterInstallCrated);
                }
            }
        }

        /// <summary>
        /// Button values are 1 for primary (install-to-print with three buttons, exit otherwise), 2
        /// for OK (three-button case only) and 3 for Back. The chosen value is mapped to a
        /// ConfirmCancelClickEvent or a Home navigation.
        /// </summary>
        private async Task DisplayCancelConfirmationModal(CancelPageViewModel vm, string confirmCancelText, bool showThreeButtons)
        {
            AlertArguments args = new AlertArguments(AlertStyle.Warning,
                _resourceInstance.GetString("CancelNotCompleteTitle.Text"),
                confirmCancelText);
            args.AddButton(AlertButtonStyle.Primary,
                showThreeButtons ? _resourceInstance.GetString("Install2Print.Content") : _resourceInstance.GetString("ExitButton.Content"), 1, true, true);
            if (showThreeButtons)
            {
                args.AddButton(AlertButtonStyle.Secondary, _resourceInstance.GetString("OKButton.Content"), 2, true, true);
            }
            args.AddButton(AlertButtonStyle.Secondary, _resourceInstance.GetString("Back.Content"), 3, true, true);

            // Execute the button's routed command
            var result = await DisplayAlert(args);
            // A null result raises no event, so the wizard stays on the current page.
            if (result != null)
            {
                // When the alert button is clicked ...
                var value = result.Value;
                // Example: a two-button dialog on OobeAppSetupOrientation with Exit clicked
                // navigates Home without any event. On other pages, Exit sends a tracking event
                // and then raises Ok. With three buttons, value 1 raises Install.
                if (value == 1)
                {
                    // Cancel/exit/go-away
                    if (IsNonOobeView(ViewType) && !showThreeButtons)
                    {
                        // Go to main
                        RaiseNavigationCommandEvent(PageId.Home);
                    }
                    else if (showThreeButtons)
                    {
                        ConfirmCancelClickEvent(this, new ConfirmCancelArgs(ConfirmCancelResponse.Install));
                    }
                    else
                    {
                        // The tracking call runs before the Ok event, so it is recorded even if a
                        // subscriber leaves the wizard.
                        DataCollector.Instance.SendSimpleUiEventAction(SimpleUiAction.ControlButtonClicked, DataCollector.Instance.CurrentScreen, "HardwareSetup-v01", "/", null, "ExitSetup");
                        ConfirmCancelClickEvent(this, new ConfirmCancelArgs(ConfirmCancelResponse.Ok));
                    }
                }
                else if (value == 2)
                {
                    // Only the three-button dialog has a button with value 2.
                    ConfirmCancelClickEvent(this, new ConfirmCancelArgs(ConfirmCancelResponse.Ok));
                }
                else if (value == 3)
                {
                    ConfirmCancelClickEvent(this, new ConfirmCancelArgs(ConfirmCancelResponse.Back));
                }
            }
        }

        private async Task DisplayYetiConfirmationModal()
        {
            string content = _resourceInstance.GetString("CancelYetiCopy1.Text");
            content = content + Environment.NewLine + Environment.NewLine;
            content += _resourceInstance.GetString("CancelYetiCopy2.Text");

            AlertArguments args = new AlertArguments(AlertStyle.Warning, _resourceInstance.GetString("CancelYetiTitle.Text"), content);
            args.AddButton(AlertButtonStyle.Primary, _resourceInstance.GetString("CancelYetiContinueButton.Content"), 1, true, true);
            args.AddButton(AlertButtonStyle.Secondary, _resourceInstance.GetString("ExitButton.Content"), 2, true, true);

            // Execute the button's routed command
            var result = await DisplayAlert(args);
            if (result != null)
            {
                // When the alert button is clicked ...
                var value = result.Value;
                if (value == 1)
                {
                    // Go to Main page
                    ConfirmCancelClickEvent(this, new ConfirmCancelArgs(ConfirmCancelResponse.Back));
                }
                else if (value == 2)
                {
                    ConfirmCancelClickEvent(this, new ConfirmCancelArgs(ConfirmCancelResponse.Ok));
                }
            }
        }

        /// <summary>
        /// Back from the invite page is routed to OwsWowPrintOwsDone through
        /// HandleNavigationCommand, which pushes OwsDone on the back stack again. Every other
        /// command goes to the base handler. The LogEnter lambda builds its message only when it is
        /// invoked.
        /// </summary>
        public override void HandleSubViewCommandRequest(object sender, EventArgs e)
        {
            SubViewCommandArgs args = e as SubViewCommandArgs;
            SubViewCommand cmd = args.Command;
            LogHelper?.LogEnter(() => $"{nameof(cmd)} = {cmd}");

            if (cmd == SubViewCommand.Back && sender is OobeInviteToPrintViewController)
            {
                LogHelper?.LogInfo(LogLevel.DBG, $"Invite : Back to Done from Invite");
                HandleNavigationCommand(this, new NavigationCommandArgs(PageId.OwsWowPrintOwsDone, false));
            }
            else
            {
                base.HandleSubViewCommandRequest(sender, e);
            }
        }

        /// <summary>
        /// On OobeAppSetupOrientation, Home is requested directly. On other pages,
        /// HomeButtonClickEvent lets subscribers decide what to do. Every branch returns true, so
        /// the caller treats the click as handled.
        /// </summary>
        public override bool HomeButtonHandled()
        {
           if (ViewType == PageId.OobeAppSetupOrientation)
            {
                RaiseNavigationCommandEvent(PageId.Home);
            }
            else if (IsNonOobeView(this.ViewType))
            {
                DisplayCancelConfirmation(null);

            }
            else
            {
                HomeButtonClickEvent(this, EventArgs.Empty);
            }

            // Indicate that the main view will handle the button click
            return true;
        }

        private bool IsNonOobeView(PageId viewType)
        {
            return this.ViewType == PageId.OobeAppSetupOrientation;
        }

        /// <summary>
        /// Retry chosen in the lost-connection dialog of the page: the click is tracked for that
        /// page, the page's view model runs the retry itself.
        /// </summary>
        public void HandleRetry(PageId pageId)
        {
            _logHelper?.LogInfo(LogLevel.Info, $"OobeWizard: retry after lost connection on {pageId}");
            // The tracking path is built from the page id's name. For example,
            // PageId.TurnOnPrinter gives "/TurnOnPrinter/", under the fixed
            // LostDeviceCommunicationModal screen name.
            DataCollector.Instance.SendSimpleUiEventAction(SimpleUiAction.ControlButtonClicked, "LostDeviceCommunicationModal", "HardwareSetup-v01", "/" + pageId + "/", null, "Retry");
        }

        #region Event Helper/Fire methods

        /// <summary>
        /// Builds the setup helper and the command arguments the wizard reads. It must be called
        /// with the title bar before the view first appears, because ViewWillAppear takes its
        /// navigation service from the result.
        /// </summary>
        public void CreateOobeCommandEventArgs(MacShellTitleBar shellTitleBar)
        {
            oobeSetupHelper = new OobeSetupHelper(_fileSystem, null, _devSettings);
            // The Wi-Fi adapter comes from a system-utilities instance resolved from the
            // container, while SetupUtils below is built with the _sysUtils field.
            var sysUtils = TheContainer.Resolve<IHPSystemUtilities>();
            oobeSetupHelper.ConnectionHelper = _deviceManager.DeviceDiscoveryService.ConnectionHelper;
            oobeSetupHelper.WifiAdapter = sysUtils.WifiAdapter;
            // Assigning the logger dereferences the adapter, so the resolved utilities must
            // provide a non-null WifiAdapter.
            oobeSetupHelper.WifiAdapter.Logger = _logHelper;
            oobeSetupHelper.SetupUtils = new IXVEVO.SetupUtils.SetupUtils(_deviceManager, _deviceManager.DeviceDiscoveryService.ConnectionHelper, _sysUtils, _logHelper);
            oobeSetupHelper.ShellTitleBar = shellTitleBar;
            // The same title bar object serves as both ShellTitleBar and NavigationService. This
            // cast throws if it does not implement INavigationService. ViewWillAppear later casts
            // NavigationService back to MacShellTitleBar.
            oobeSetupHelper.NavigationService = (INavigationService)oobeSetupHelper.ShellTitleBar;
            oobeSetupHelper.HpFileSystem = _fileSystem;
            oobeSetupHelper.IsAppSmb = true;

            // Two commands map names to pages: ShareTarget to Invite and PrintChoice to
            // OobeAppSetupOrientation.
            var commands = new List<IExtensionCommand>();
            var shareTargetCommand = new GenericCommand("ShareTarget", null)
            {
                CommandPageType = PageId.Invite
            };
            var printDeliveryCommand = new GenericCommand("PrintChoice", null)
            {
                CommandPageType = PageId.OobeAppSetupOrientation
            };

            commands.Add(shareTargetCommand);
            commands.Add(printDeliveryCommand);

            // Replaces any earlier arguments with fresh defaults. LaunchFrom starts as an empty
            // string, so DisplayCancelConfirmation shows its dialog unless LaunchFrom is changed
            // later.
            OobeCommandArgs = new OobeExtCommandEventArgs();
            OobeCommandArgs.IsAppSmb = true;
            OobeCommandArgs.AppSettings = _appSettings;
            OobeCommandArgs.DeveloperSettings = _devSettings;
            OobeCommandArgs.CanCreateOwsSession = true;
            OobeCommandArgs.OobeSetupModel = string.Empty;
            OobeCommandArgs.DevicePicked = null;
            OobeCommandArgs.Commands = commands;
            OobeCommandArgs.LaunchFrom = string.Empty;
            OobeCommandArgs.OobeSetupHelper = oobeSetupHelper;
            OobeCommandArgs.InviteLaunchFromOobe = false;
            OobeCommandArgs.UseThisDevice = null;

        }

        /// <summary>
        /// Wraps a contract in a DeviceVm, initializes it and raises DeviceSelected with a new
        /// DeviceModel. A null device raises nothing.
        /// </summary>
        private void RaiseDeviceSelected(SmartAppDeviceDataContract device)
        {
            if (device != null)
            {
                var deviceVm = new DeviceVm(device, _deviceManager);
                deviceVm?.Initialize();
                var deviceModel = new DeviceModel(deviceVm);
                DeviceSelected(deviceModel);
            }
        }
        #endregion Event Helper/Fire methods


        #region "NSButton Action Handlers"
       /// <summary>
        /// Called when [left button click].
        /// </summary>
        /// <param name="sender">The sender.</param>
        [Action("OnLeftButton_Click:")]
        private void OnLeftButton_Click(NSObject sender)
        {
            // Each button action only raises its event with this controller as sender. What a
            // click does is left entirely to subscribers.
            LeftButtonClickEvent(this, EventArgs.Empty);
        }


        /// <summary>
        /// Called when [middle button click].
        /// </summary>
        /// <param name="sender">The sender.</param>
        [Action("OnMiddleButton_Click:")]
        private void OnMiddleButton_Click(NSObject sender)
        {
            MiddleButtonClickEvent(this, EventArgs.Empty);
        }

        /// <summary>
        /// Called when [right button click].
        /// </summary>
        /// <param name="sender">The sender.</param>
        [Action("OnRightButton_Click:")]
        private void OnRightButton_Click(NSObject sender)
        {
            // On these three pages the right button turns into a progress state before the event
            // is raised. Subscribers therefore see it hidden, and HandleNavigationCommand restores
            // it on the next navigation.
            if (PageId.DiscoveredPrinterFound == ViewType
                || PageId.MatchingPrinterFinish == ViewType
                || PageId.ChooseConnection == ViewType)
            {
                RightButtonProgress = true;
                RightButtonVisible = false;
            }

            RightButtonClickEvent(this, EventArgs.Empty);
        }

        #endregion "NSButton Action Handlers"
        #region "OutLet"
        /// <summary>
        /// Outlets are filled in when the nib or storyboard is loaded and stay null until then. The
        /// button-text setters and ViewWillAppear rely on them being connected.
        /// </summary>
        [Outlet]
        AppKit.NSView ContentView { get; set; }
        [Outlet]
        Gotham_CustomControls.HyperLinkText HyperlinkMiddleButton { get; set; }

        [Outlet]
        Gotham_CustomControls.GreyButtonWithText LeftButton { get; set; }

        [Outlet]
        Gotham_CustomControls.GreyButtonWithText MiddleButton { get; set; }

        [Outlet]
        Gotham_CustomControls.BlueButtonWithText RightButton { get; set; }



        /// <summary>
        /// Disposes and nulls each connected outlet. The null checks make a second call do nothing.
        /// The shaded box is not an outlet and is not released here, and no button property setter
        /// may be used after this call.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (ContentView != null) {
                ContentView.Dispose ();
                ContentView = null;
            }
            if (HyperlinkMiddleButton != null) {
                HyperlinkMiddleButton.Dispose ();
                HyperlinkMiddleButton = null;
            }
            if (LeftButton != null) {
                LeftButton.Dispose ();
                LeftButton = null;
            }

            if (MiddleButton != null) {
                MiddleButton.Dispose ();
                MiddleButton = null;
            }

            if (RightButton != null) {
                RightButton.Dispose ();
                RightButton = null;
            }
        }

        #endregion
    }
}
