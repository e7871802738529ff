/*
 * Presents opt-in consent for printer-based tracking and app usage data, showing localized HTML
 * text in embedded web views next to checkboxes tied to a shared view model. ViewDidLoad builds
 * the HTML, sizes the printer text to its rendered height, wires link clicks and window-resize
 * reloads, and then follows the model's ShowPBUTConsent changes. The review-settings panel is
 * collapsed on first appearance. Expanding it copies the model's opt-in values into the
 * checkboxes, and each checkbox click writes back to the model and recomputes
 * AcceptDefaultSettings. VM must be assigned before the view loads.
 */
using System;
using Foundation;
using AppKit;
using ObjCRuntime;
using System.ComponentModel;
using HPResourceInstance.Abstractions;
using System.Threading.Tasks;
using IXVEVO.ExtensionsVm.PrinterControlContentVm;
using Gotham_Common;
using Gotham_CustomControls;
using IXVEVO.ExtensionViewModels.CommonUi;

namespace Gotham_Mac
{
    public partial class AgreementSubViewController : BaseViewController
    {
        // Resource system localization instance
        private IResourceInstance _resourceInstance;
        private string _printerOptInTextString;
        private bool? _isPBUTChecked;
        private bool _showPBUT;
        private bool? _isAppUsageDataOpted;
        private bool _showAppUsageDataConsent;
        private bool _viewAppeared;
		private string _agreementstitle;
		private string _reviewSettingsText;
		private string _promoOptInText;
		private string _usageDataOptInText;

		// Matches the name used in Storyboard
        [Export("AgreementsTitle")]
		public string AgreementsTitle
        {
            get => _agreementstitle; 
            set
            {
                // The Will/DidChangeValue pair raises key-value observing notices, so storyboard
                // controls bound to this key pick up the new text.
                WillChangeValue("AgreementsTitle");
                _agreementstitle = value;
                DidChangeValue("AgreementsTitle");
            }
        }

		// Matches the name used in Storyboard
		[Export("ReviewSettingsText")]
		public string ReviewSettingsText
		{
			get => _reviewSettingsText;
			set
			{
				WillChangeValue("ReviewSettingsText");
				_reviewSettingsText = value;
				DidChangeValue("ReviewSettingsText");
			}
		}

		// Matches the name used in Storyboard
		[Export("PromoOptInText")]
		public string PromoOptInText
		{
			get => _promoOptInText;
			set
			{
				WillChangeValue("PromoOptInText");
				_promoOptInText = value;
				DidChangeValue("PromoOptInText");
			}
		}

		// Matches the name used in Storyboard
		[Export("UsageDataOptInText")]
		public string UsageDataOptInText
		{
			get => _usageDataOptInText;
			set
			{
				WillChangeValue("UsageDataOptInText");
				_usageDataOptInText = value;
				DidChangeValue("UsageDataOptInText");
			}
		}

		#region Constructors

		// Called when created from unmanaged code
		public AgreementSubViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }
        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public AgreementSubViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }
        // Call to load from the XIB/NIB file
        public AgreementSubViewController() : base("AgreementSubView", NSBundle.MainBundle)
        {
            Initialize();
        }

        // Shared initialization code
        void Initialize()
        {
            if (_resourceInstance == null)
            {
                _resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.OobeSetup);
            }
        }

        #endregion

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            // Both the usage-data checkbox and its explanatory text start hidden, while the
            // printer consent row follows the model's ShowPBUTConsent flag.
            SendAnonUsageData_Button.Hidden = true;
            AutomaticDataCollectionTextView.Hidden = true;
            SendPrinterInfo_Button.Hidden = !VM.ShowPBUTConsent;
            PrinterBasedTracking.Hidden = !VM.ShowPBUTConsent;

            VM.PropertyChanged += VM_PropertyChanged;

            // Set this appropriately from localization.
            _printerOptInTextString = _resourceInstance.GetString("PrinterOptInText1.Text");
            // The three localized paragraphs are joined with HTML breaks, giving
            // "A<br><br>B<br><br>C", and the whole string is then wrapped in a styled paragraph.
            _printerOptInTextString += "<br><br>";
            _printerOptInTextString += _resourceInstance.GetString("PrinterOptInText2.Text");
            _printerOptInTextString += "<br><br>";
            _printerOptInTextString += _resourceInstance.GetString("PrinterOptInText3.Text"); 
            string p1 = "<p style=\"font-family:HPSimplified-Regular;" +
                "font-size:15px;" +
                "line-height:1.7;\">";
            string p2 = "</p>";
            // The result is kept in a field because each window resize reloads this same markup.
            _printerOptInTextString = p1 + _printerOptInTextString + p2;

            PrinterOptInText.SetWebViewContent(_printerOptInTextString,true, false);
            PrinterOptInText.MakeTextStandardSize(this);
            PrinterOptInText.TranslatesAutoresizingMaskIntoConstraints = false;
            // Scrolling is off, so the text is only fully visible if the height constraint matches
            // the rendered content.
            PrinterOptInText.MainFrame.FrameView.AllowsScrolling = false;

            // After each load, the height constraint is set to the rendered document height. For
            // example, 240 points of text gives a 240-point-tall view.
            PrinterOptInText.FinishedLoad += (sender, e) => {
                PrinterOptInTextConstraint.Constant = e.ForFrame.FrameView.DocumentView.Frame.Height;
                this.PrinterOptInText.UpdateConstraints();
            };

            // A null object means resizes of any window are observed. The selector maps to
            // BoundsDidChangeNotification, whose reload fires FinishedLoad again, so the height is
            // recomputed for the new width.
            NSNotificationCenter.DefaultCenter.AddObserver(this, new Selector("WindowDidResizeNotification"), NSWindow.DidResizeNotification, null);

            // Link clicks inside the HTML arrive as ids. The two known ids open their pages in the
            // default browser, and any other id is ignored.
            PrinterOptInText.LinkIdEvent += (sender, e) =>
            {
                if ( e.Id.Equals("hpPrivacyStatementId"))
                {
                    NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl("http://www.vendor.example/go/privacy"));
                    Console.WriteLine("Go to IXVEVO Privacy!");
                }
                else if (e.Id.Equals("googleAnalyticsId"))
                {
                    NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl("https://www.google.com/policies/privacy/"));
                    Console.WriteLine("Go to GA Privacy!");
                }
            };

            // This uses the same styled paragraph wrapper, but unlike the printer text, it has no
            // height constraint to update.
            AutomaticDataCollectionTextView.SetWebViewContent(p1 + _resourceInstance.GetString("AutomaticDataCollection.Text") + p2,true, false);
            AutomaticDataCollectionTextView.MakeTextStandardSize(this);
            AutomaticDataCollectionTextView.TranslatesAutoresizingMaskIntoConstraints = false;
            AutomaticDataCollectionTextView.MainFrame.FrameView.AllowsScrolling = false;
            AutomaticDataCollectionTextView.FinishedLoad += (sender, e) => {
                this.AutomaticDataCollectionTextView.UpdateConstraints();
            };

            // Localize Static Text
            PrinterBasedTracking.StringValue = _resourceInstance.GetString("PrinterBasedTrackingText.Text");
            ReviewSettingsTitle.StringValue = _resourceInstance.GetString("ReviewSettingsTitle.Text");
        }

        [Export("WindowDidResizeNotification")]
        public void BoundsDidChangeNotification()
        {
            PrinterOptInText.SetWebViewContent(_printerOptInTextString, true, false);
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();
            // The flag limits the collapse of the review panel to the first appearance, so a later
            // return to this page keeps whatever expanded state the user left.
            if (!_viewAppeared)
            {
                PrepViewController();
                _viewAppeared = true;
            }
        }

        /// <summary>
        /// Model notifications can arrive on any thread, so the property name is captured first and
        /// the outlet changes run on the main thread. Only ShowPBUTConsent changes are handled.
        /// </summary>
        void VM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var prop = e.PropertyName;
            InvokeOnMainThread(delegate
            {
                if (prop == "ShowPBUTConsent")
                {
                    SendPrinterInfo_Button.Hidden = !VM.ShowPBUTConsent;
                    PrinterBasedTracking.Hidden = !VM.ShowPBUTConsent;
                }
            });
        }

        public void EnableAllOptions(bool enable)
        {
            SendPrinterInfo_Button.Enabled = enable;
            SendAnonUsageData_Button.Enabled = enable;
        }

        private void PrepViewController()
        {
            ShowReviewSettingsExpando(false);
        }

        private void LoadViewSettingsFromUserSettings()
        {
            // Null model values go through the nullable overload and show as Off.
            SetButtonOn(SendPrinterInfo_Button, VM.IsPrinterTrackingOptedIn);
            SetButtonOn(SendAnonUsageData_Button, VM.IsAppUsageDataOptedIn);
        }

        private void UpdateButtonWithAppSetting(NSButton theButton, string appSettingKey)
        {
            // The async read is started without waiting. The button changes once the setting
            // arrives, through SetButtonOn's main-thread dispatch.
            UpdateButtonWithAppSettingAsync(theButton, appSettingKey).ConfigureAwait(false);
        }
        async private Task UpdateButtonWithAppSettingAsync(NSButton theButton, string appSettingKey)
        {
            var settingEnabled = await _settingsHelper?.GetSettingAsBool(appSettingKey);
            SetButtonOn(theButton, settingEnabled);
        }

        private void ShowReviewSettingsExpando(bool showIt)
        {
            if (ReviewSettingsHiddenPanel != null)
            {
                // The model's current values are copied into the checkboxes before the panel is
                // revealed, so it never shows stale states.
                if (showIt)
                {
                    LoadViewSettingsFromUserSettings();
                }

                ReviewSettingsHiddenPanel.Hidden = !showIt;
                var h = TopStackView;
                // Constraints and layout are forced now, so the parent sees the new size when it
                // is told to resize.
                View.UpdateConstraintsForSubtreeIfNeeded();
                View.LayoutSubtreeIfNeeded();
            }
            ((AgreementsViewController)ParentViewController).ContentViewResized();

            return;
        }


        #region "Tiny Widget Helpers"
        private bool ButtonIsOn(NSObject sender)
        {
            var isOn = false;
            InvokeOnMainThread(delegate
            {
                var theButton = (NSButton)sender;
                // Any state other than Off, including Mixed, counts as on.
                isOn = (theButton.State != NSCellStateValue.Off) ? true : false;
            });

            return isOn;
        }

        private void SetButtonOn(NSButton iButton, bool? iOn)
        {
            // A null value falls through as false, so an unknown opt-in shows unchecked.
            var bVal = false;
            if (iOn.HasValue)
            {
                bVal = (bool)iOn;
            }
            InvokeOnMainThread(delegate
            {
                iButton.State = bVal ? NSCellStateValue.On : NSCellStateValue.Off;
            });
        }
        private void SetButtonOn(NSButton iButton, bool iOn)
        {
            InvokeOnMainThread(delegate
            {
                iButton.State = iOn ? NSCellStateValue.On : NSCellStateValue.Off;
            });
        }

        #endregion 

        partial void ReviewSettingsExpando_Clicked(NSObject sender)
        {
            // The expander's own checked state decides whether the panel opens or closes.
            ShowReviewSettingsExpando(ButtonIsOn(sender));
        }

        // Matches the name used in Storyboard
        partial void SendAnonUsageData_Clicked(NSObject sender)
        {
            if (VM == null)
            {
                return;
            }
            VM.IsAppUsageDataOptedIn = ButtonIsOn(sender);
            // AcceptDefaultSettings is true only when both opt-ins are true. For example, usage
            // data on and printer tracking off gives false.
            if (VM.IsAppUsageDataOptedIn.Value && VM.IsPrinterTrackingOptedIn.Value)
            {
                VM.AcceptDefaultSettings = true;
            }
            else
            {
                VM.AcceptDefaultSettings = false;
            }
        }

        // Matches the name used in Storyboard
        partial void SendPrinterInfo_Clicked(NSObject sender)
        {
            if (VM == null)
            {
                return;
            }

            // The same rule applies as in the usage-data handler, so either checkbox can flip
            // AcceptDefaultSettings.
            VM.IsPrinterTrackingOptedIn = ButtonIsOn(sender);
            if (VM.IsAppUsageDataOptedIn.Value && VM.IsPrinterTrackingOptedIn.Value)
            {
                VM.AcceptDefaultSettings = true;
            }
            else
            {
                VM.AcceptDefaultSettings = false;
            }
        }

        /// <summary>
        /// ViewDidLoad reads this model directly, so it must be set before the view loads.
        /// </summary>
        public AgreementsPageViewModel VM;
    }
}
