/*
 * Shows the printer-install wizard step. ViewWillAppear fills in the localized title and text, and
 * the right button quits the application. The middle button shows the spinner, picks an address
 * identifier for the current device, waits half a second, hides the spinner and disables itself.
 * It then shows an error alert offering a support page or exit when installResult is false.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using AppKit;
using Foundation;
using Gotham_Common;
using Gotham_CustomControls;
using Gotham_CustomControls.CustomControlExtension;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.Logger;

namespace Oobe.SmbOnboarding
{
    public partial class InstallPrinterViewController : OobeViewController
    {
        public InstallPrinterViewController(IntPtr handle)
            : base(handle)
        {
            Initialize();
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public InstallPrinterViewController(NSCoder coder)
            : base(coder)
        {
            Initialize();
        }

        // Shared initialization code
        void Initialize()
        {

        }

        #region Constructors

        // Call to load from the XIB/NIB file
        public InstallPrinterViewController() : base("NSView", NSBundle.MainBundle)
        {
            Initialize();
        }

        #endregion

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();
            InstallTitle.StringValue = _resourceInstance.GetString("InstallTitle.Text");
            InstallText.StringValue = _resourceInstance.GetString("InstallText.Text");
        }

        /// <summary>
        /// The right button ends the application outright instead of moving to another page.
        /// </summary>
        public override void HandleRightButtonClick(object sender, EventArgs args)
        {
            NSApplication.SharedApplication.Terminate(NSApplication.SharedApplication);
        }

        public override async void HandleMiddleButtonClick(object sender, System.EventArgs args)
        {
            // The base handler runs first, then this screen's install steps.
            base.HandleMiddleButtonClick(sender, args);
            InstallProgress.Hidden = false;
            var currDevice = Wizard.OobeCommandArgs.OobeSetupHelper.CurrentDevice;
            string printerAddressIdentifier = currDevice.DisplayName;
            if (printerAddressIdentifier.Contains("(") && printerAddressIdentifier.Contains(")"))
            {
                printerAddressIdentifier = printerAddressIdentifier.Split(new char[] { '(', ')' })[1];
            }
            bool installResult = false;

            // Delay for half a second before starting the install to allow the spinner to appear
            _logHelper?.LogInfo(LogLevel.Verbose, "AutomatePrinterInstall Started");
            await Task.Delay(TimeSpan.FromSeconds(0.5));
            // Prefers the device's Uuid and falls back to its IpAddress when the Uuid is null or
            // empty.
            var addressIdentifier = String.IsNullOrEmpty(currDevice.Uuid) ? currDevice.IpAddress : currDevice.Uuid;
            _logHelper.LogInfo(LogLevel.Verbose, () => $"AutomatePrinterInstall printer addressIdentifier:{addressIdentifier}");
            new CancellationTokenSource().Token.GetAwaiter();

            InstallProgress.Hidden = true;
            // Disabling the middle button keeps the step from being started a second time.
            Wizard.WizardMiddleButton.Enabled = false;

            if (!installResult)
            {
                // Button value 1 opens a support page and 2 quits. A null result, or the alert
                // closing any other way, leaves the screen as it is.
                AlertArguments alert1 = new AlertArguments(AlertStyle.Error, _resourceInstance.GetString("InstallFailAlertTitle.Text"), _resourceInstance.GetString("InstallFailAlertText.Text"), null);
                alert1.AddButton(AlertButtonStyle.Primary, _resourceInstance.GetString("GetSupport.Content"), 1);
                alert1.AddButton(AlertButtonStyle.Secondary, _resourceInstance.GetString("ExitButton.Content"), 2);
                AlertResultCommandArgs result1 = await DisplayAlert(alert1);
                if (result1 != null)
                {
                    switch (result1.Value)
                    {
                        case 1:
                            // OfficePrinter devices are sent to a dedicated support page, and
                            // every other business model goes to the general support page.
                            if (Wizard.OobeCommandArgs.OobeSetupHelper.PrinterBizModel == BizModelEnum.OfficePrinter)
                            {
                                NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl("https://www.vendor.example/plus-pro-support"));
                            }
                            else
                            {
                                NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl("http://www.vendor.example/support"));
                            }
                            break;
                        case 2:
                            NSApplication.SharedApplication.Terminate(NSApplication.SharedApplication);
                            break;
                    }
                }
            }
        }
    }
}
