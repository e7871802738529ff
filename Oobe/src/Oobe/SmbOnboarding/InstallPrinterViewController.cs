/*
 * Runs the printer-install step of onboarding, with title and text loaded from resources when the
 * view appears. The right button quits the application. The middle button shows a progress
 * indicator and derives a printer name and an address identifier from the wizard's current device.
 * It then hides the indicator and disables the middle button. When installResult is false, an
 * error alert offers a support link or exiting the app.
 */
using System;
using System.Threading.Tasks;
using AppKit;
using Foundation;
using Gotham_Common;
using Gotham_CustomControls;
using IXVEVO.DataCollection;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using IXVEVO.Jarvis.Logger;

namespace Oobe.SmbOnboarding
{
	[Register(nameof(InstallPrinterViewController))]
	public partial class InstallPrinterViewController : OobeViewController
    {
		public InstallPrinterViewController (IntPtr handle) : base (handle)
		{
            Initialize();
		}

        // Called when created from unmanaged code
        [Export("initWithCoder:")]
        public InstallPrinterViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        // Call to load from the XIB/NIB file
        public InstallPrinterViewController() : base("NSView", NSBundle.MainBundle)
        {
            Initialize();
        }

        // Shared initialization code
        void Initialize()
        {
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();

            InstallTitle.StringValue = _resourceInstance.GetString("InstallTitle.Text");
            InstallText.StringValue = _resourceInstance.GetString("InstallText.Text");
        }

        public override void HandleRightButtonClick(object sender, EventArgs args)
        {
            // Terminating the shared application ends the whole process, not just the wizard.
            NSApplication.SharedApplication.Terminate(NSApplication.SharedApplication);
        }

        public override async void HandleMiddleButtonClick(object sender, EventArgs args)
        {
            base.HandleMiddleButtonClick(sender, args);
            InstallProgress.Hidden = false;
            var currDevice = Wizard.OobeCommandArgs.OobeSetupHelper.CurrentDevice;
            var printerName = currDevice.DisplayName;
            // Keeps only the text between the parentheses: "Office Printer (M400)" splits into
            // "Office Printer ", "M400" and "", so index 1 gives "M400".
            if (printerName.Contains("(") && printerName.Contains(")"))
            {
                printerName = printerName.Split(new char[] { '(', ')' })[1];
            }

            bool installResult = false;

            BaseViewController._logHelper?.LogInfo(LogLevel.Trace, $"AutomatePrinterInstall Started");

            // Waits half a second while the progress indicator is visible.
            await Task.Delay(TimeSpan.FromSeconds(0.5));

            // By default most printers are addressed by UUID whereas the M277 needs to be addressed by IP Address.  
            // Need to this make some assumptions regarding what ID to pass.
            string addressIdentifier;
            // The UUID wins whenever it is non-empty; otherwise the IP address is used as it
            // stands, even if that is empty too.
            if (!string.IsNullOrEmpty(currDevice.Uuid))
            {
                addressIdentifier = currDevice.Uuid;
            }
            else
            {
                addressIdentifier = currDevice.IpAddress;
            }

            BaseViewController._logHelper.LogInfo(LogLevel.Trace, $"AutomatePrinterInstall printer addressIdentifier:{addressIdentifier}");

            InstallProgress.Hidden = true;
            // Disabling the middle button stops the step from being started again from this
            // screen.
            Wizard.WizardMiddleButton.Enabled = false;

            if (!installResult)
            {
                // Automated Installation failed inform the user and provide actions to choose.
                AlertArguments alertArgs = new AlertArguments(AlertStyle.Error,
                _resourceInstance.GetString("InstallFailAlertTitle.Text"),
                _resourceInstance.GetString("InstallFailAlertText.Text"));

                alertArgs.AddButton(AlertButtonStyle.Primary, _resourceInstance.GetString("GetSupport.Content"), 1);
                alertArgs.AddButton(AlertButtonStyle.Secondary, _resourceInstance.GetString("ExitButton.Content"), 2);

                var result = await DisplayAlert(alertArgs);
                if (result != null)
                {
                    switch (result.Value)
                    {
                        case 1:
                            // The support page opened depends on the printer's business model,
                            // with the Plus model getting its own page.
                            if (Wizard.OobeCommandArgs.OobeSetupHelper.PrinterBizModel == BizModelEnum.Plus)
                            {
                                AppKit.NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl("https://www.vendor.example/plus-pro-support"));
                            }
                            else
                            {
                                AppKit.NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl("http://www.vendor.example/support"));
                            }
                            break;
                        case 2:
                            // Button 2 quits the application; a dismissed alert (null result)
                            // leaves the screen as it is.
                            NSApplication.SharedApplication.Terminate(NSApplication.SharedApplication);
                            break;
                    }
                }
            }
        }
    }
}
