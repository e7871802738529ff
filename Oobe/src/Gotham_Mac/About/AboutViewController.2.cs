using System;
using AppKit;
using Foundation;
using Gotham_Common;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.SysUtils;
using HPResourceInstance.Abstractions;
using IXVEVO.SwaggerSvcs.ohmerDev;
using IXVEVO.Help;

namespace Gotham_Mac.About
{
    [Register("AboutViewController")]
    public class AboutViewController : BaseViewController
    {
        /// <summary>
        /// Static, so every controller shares one resource instance; Initialize fetches it only
        /// while it is still null.
        /// </summary>
        static IResourceInstance _resourceInstance;

        /// <summary>
        /// Time of the first tap in the current sequence; DateTime.MinValue means no sequence is
        /// running.
        /// </summary>
        DateTime _start;
        int _iconTapCount;

        string _aboutString;
        string _versionString;

        public AboutViewController(IntPtr handle) : base(handle) => Initialize();

        [Export("initWithCoder:")]
        public AboutViewController(NSCoder coder) : base(coder) => Initialize();

        public AboutViewController() : base("AboutView", NSBundle.MainBundle) => Initialize();

        private void Initialize()
        {
            if (_resourceInstance == null)
            {
                _resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.Home);
            }
        }

        public new AboutView View
        {
            get
            {
                return (AboutView)base.View;
            }
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            _aboutString = _resourceInstance.GetString("AboutFormat");
            _versionString = _resourceInstance.GetString("VersionFormat");
            // Resetting both tap fields here means a freshly loaded view starts with no tap
            // sequence.
            _start = DateTime.MinValue;
            _iconTapCount = 0;
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();
            // Make the window non-resizable
            var window = View.Window;
            // Clearing only the Resizable bit with and-not keeps every other style flag the window
            // already has.
            window.StyleMask &= ~NSWindowStyle.Resizable;
            
			string appName = SystemInfoStatic.GetAppName();
			// The AboutFormat resource is used as a format string, with the app name as argument
			// {0}.
			window.Title = string.Format(_aboutString, appName);
            VersionText.StringValue = string.Format(_versionString, SystemInfoStatic.GetAppVersionForDisplay());
            AppNameText.StringValue = SystemInfoStatic.GetAppName();
            CopyrightText.StringValue = SystemInfoStatic.GetAppCopyrightString();
            FillLicenseText();
           
        }

        
        void FillLicenseText()
        {
            string licensePath = "Licenses/";
            // The file is looked up under Licenses/ in the bundle's resource folder; if it is
            // missing or empty, the text view is left blank.
            string licenseText = LoadStringFromTextFileName(licensePath + "MIT License.txt");

            LicenseText.Value = licenseText;
            NSFont font = NSFont.FromFontName("Menlo", 9);
            LicenseText.Font = font;
           
        }
        string LoadStringFromTextFileName(string iTextFileName)
        {
            string ldString = "";
            if (iTextFileName != null && iTextFileName.Length > 0)
            {
                // Joins the bundle resource path and the relative name into an absolute path; when
                // FromFile yields null, the result stays an empty string.
                NSData licenseTextData = NSData.FromFile(NSBundle.MainBundle.ResourcePath + "/" + iTextFileName);
                if (licenseTextData != null && licenseTextData.Length > 0)
                {
                    // The bytes are decoded as UTF-8, and the NSString converts implicitly to a
                    // .NET string.
                    ldString = new NSString(licenseTextData, NSStringEncoding.UTF8);
                }
            }
            return ldString;
        }
        #region -- Outlets --

        [Outlet]
        AppKit.NSTextField AppNameText { get; set; }

        [Outlet]
        AppKit.NSTextField CopyrightText { get; set; }

        [Outlet]
        AppKit.NSTextView LicenseText { get; set; }

        [Outlet]
        AppKit.NSBox LicenseTextBoxView { get; set; }

        [Outlet]
        AppKit.NSTextField VersionText { get; set; }
        
#endregion


        #region -- Actions --
     
        [Action("OnLogo_Click:")]
        void OnLogo_Click(NSObject sender)
        {
            // Example: a first tap at 0 s sets the count to 1, later taps raise it, and the tenth
            // tap opens developer options. The 20 s window is measured from the first tap, not the
            // previous one, so a tap at 21 s restarts the sequence at count 1 from that moment.
            if (_start != DateTime.MinValue)
            {
                var duration = DateTime.UtcNow.Subtract(_start);
                if (duration.TotalSeconds <= 20)
                {
                    _iconTapCount = ++_iconTapCount;
                    if (_iconTapCount == 10)
                    {
                        // Resetting before presenting makes the next logo tap begin a new
                        // sequence.
                        _start = DateTime.MinValue;
                        _iconTapCount = 0;
                        DeveloperOptionsViewController devOptionsControllerModel = new DeveloperOptionsViewController();
                        PresentViewControllerAsModalWindow(devOptionsControllerModel);
                    }
                    return;
                }
                else
                {   //this tap was too late, start over
                    _iconTapCount = 1;
                    _start = DateTime.UtcNow;
                    return;
                }
            }

            // This is the inital logo tap, initialize
            _start = DateTime.UtcNow;
            _iconTapCount = ++_iconTapCount;
        }

        private void ReleaseDesignerOutlets()
        {

            // Each outlet is disposed and set to null only when it is present, so a repeated call
            // skips the outlets already released.
            if (AppNameText != null)
            {
                AppNameText.Dispose();
                AppNameText = null;
            }
            if (CopyrightText != null)
            {
                CopyrightText.Dispose();
                CopyrightText = null;
            }

            if (LicenseTextBoxView != null)
            {
                LicenseTextBoxView.Dispose();
                LicenseTextBoxView = null;
            }

            if (LicenseText != null)
            {
                LicenseText.Dispose();
                LicenseText = null;
            }

            if (VersionText != null)
            {
                VersionText.Dispose();
                VersionText = null;
            }
        }
        #endregion
    }
}
