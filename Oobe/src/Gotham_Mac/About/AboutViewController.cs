using System;
using AppKit;
using Foundation;
using IXVEVO.ExtensionsVm.Conventions;
using IXVEVO.Jarvis.SysUtils;
using IXVEVO.Jarvis.Logger;
using HPResourceInstance.Abstractions;
using Gotham_Common;

namespace Gotham_Mac.About
{
	[Register("AboutViewController")]
    public class AboutViewController : BaseViewController
    {
        // ************************
        // * Data Members
        //
        private static IResourceInstance _resourceInstance;
        private string _aboutString;
        private int _iconTapCount;
        /// <summary>
        /// Time of the first counted logo click; DateTime.MinValue means no click window is open.
        /// </summary>
        private DateTime _start;
        private string _versionString;
        // *
        // ************************

        public AboutViewController(IntPtr handle) : base(handle)
		{
			Initialize();
		}

		[Export("initWithCoder:")]
		public AboutViewController(NSCoder coder) : base(coder)
		{
			Initialize();
		}

		public AboutViewController() : base("AboutView", NSBundle.MainBundle)
		{
			Initialize();
		}

		void Initialize()
		{

            // Resource instance theApp
            if (_resourceInstance == null)
            {
                _resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.App);
            }


        }

        /// <summary>
        /// Narrows the base view to AboutView; the cast throws if the loaded root view is of
        /// another class.
        /// </summary>
        public AboutView View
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

            // Resetting here makes the click counter start with no open window each time the view
            // loads.
            _start = DateTime.MinValue;
            _iconTapCount = 0;
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();

            NSWindow window = View.Window;

            // Clears only the resizable bit and leaves the other style flags as they were.
            window.StyleMask = window.StyleMask & ~NSWindowStyle.Resizable;

            //
            // Set up the window title and other items based on the app and SDK information
            //
            string appName = SystemInfoStatic.GetAppName();

            // The format strings loaded in ViewDidLoad receive the app name and the display
            // version as their single format argument.
            window.Title = string.Format(_aboutString, appName);
            VersionText.StringValue = string.Format(_versionString, SystemInfoStatic.GetAppVersionForDisplay());
            AppNameText.StringValue = SystemInfoStatic.GetAppName();
            CopyrightText.StringValue = SystemInfoStatic.GetAppCopyrightString();

            FillLicenseText();


        }

        void FillLicenseText()
        {
            // Path relative to the bundle's resource folder; LoadStringFromTextFileName adds the
            // ResourcePath prefix.
            string theLicenseDir = "Licenses/";

            string theFile = theLicenseDir + "MIT License.txt";

            string fileString = LoadStringFromTextFileName(theFile);

            // Gets an empty string when the file is missing or empty.
            LicenseText.Value = fileString;

            // make it small please
            NSFont theFont = NSFont.FromFontName("Menlo", 9);
            LicenseText.Font = theFont;
        }

        /// <summary>
        /// Returns an empty string for a null or empty name, an unreadable file or zero-length
        /// data; otherwise it decodes the bytes as UTF-8 from ResourcePath plus "/" plus the name.
        /// </summary>
        string LoadStringFromTextFileName(string iTextFileName)
        {
            String the_out_String = "";
            if (iTextFileName != null && iTextFileName.Length > 0)
            {
                NSData theData = NSData.FromFile(NSBundle.MainBundle.ResourcePath + "/" + iTextFileName);

                if (theData != null && theData.Length > 0)
                {
                    the_out_String = NSString.FromData(theData, NSStringEncoding.UTF8).ToString();
                }
            }
            return the_out_String;
        }

        #region Designer generated code

        [Outlet]
		NSTextField AppNameText { get; set; }

		[Outlet]
		NSTextField CopyrightText { get; set; }

		[Outlet]
		NSTextView LicenseText { get; set; }

		[Outlet]
		NSBox LicenseTextBoxView { get; set; }

		[Outlet]
		NSTextField VersionText { get; set; }

		/// <summary>
		/// Counts clicks inside a 20-second window that opens at the first click. For example,
		/// clicks at 0 s through 9 s make the tenth click, at 9 s, open the dialog. A click at 25 s
		/// instead starts a new window with a count of 1.
		/// </summary>
		[Action("OnLogo_Click:")]
		void OnLogo_Click(NSObject sender)
		{
			if (_start != DateTime.MinValue)
			{
                //If no more than 20 seconds have passed, count the tap
				if (DateTime.UtcNow.Subtract(_start).TotalSeconds <= 20)
				{
					_iconTapCount++;
                    //If this is the 10th tap, show the Developer Options dialog
                    if (_iconTapCount == 10)
					{
						// Resetting before presenting means the next click opens a fresh window.
						_start = DateTime.MinValue;
                        _iconTapCount = 0;

						DeveloperOptionsViewController developerOptions = new DeveloperOptionsViewController();
						PresentViewControllerAsModalWindow(developerOptions);
                    }
				}
				else
				{
                    _iconTapCount = 1;
					_start = DateTime.UtcNow;
                }
			}
			else
			{
				// No window is open, so this click starts one; the count goes from 0 to 1.
				_start = DateTime.UtcNow;
                _iconTapCount++;
			}
		}

        /// <summary>
        /// Disposes each outlet that is set and clears its reference, so a second call finds
        /// nothing to release.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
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
