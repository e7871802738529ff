/*
 * Drives a privacy settings page in a Cocoa view. At construction it builds the toolbar layout and
 * sets the page name. On each appearance it fills the labels and link buttons with localized text
 * and a fixed typeface, and it attaches the link click handlers only once. Three links open web
 * pages through the shared workspace, while the promotions link asks the base controller to move
 * to the personal info page. The localized-string source is a static field shared by all instances
 * and fetched by whichever Initialize call first finds it null.
 */
using System;
using System.Collections.Generic;
using AppKit;
using Foundation;
using Gotham_Common;
using Gotham_CustomControls;
using IXVEVO.ExtensionViewModels.CommonUi;
namespace Gotham_Mac
{
	[Register("PrivacyViewController")]
	public class PrivacyViewController : BaseViewController
	{
		#region Constructors
		/// <summary>
		/// Static, so one lookup serves every instance; Initialize must have run before
		/// ViewWillAppear reads strings from it.
		/// </summary>
		private static HPResourceInstance.Abstractions.IResourceInstance _resourceInstance;
		private bool _isRetargeted = false;
		/// <summary>
		/// ViewWillAppear runs on every appearance, so without this flag each visit would add
		/// another copy of every click lambda and one click would open the same page several times.
		/// </summary>
		private bool _linkHandlersAdded = false;
		/// <summary>
		/// Toolbar items in the order added: navigation and home, a fixed space, the title between
		/// two flexible spaces, then three fixed spaces at the end.
		/// </summary>
		public List<ToolbarItem> PrivacyToolbarItems;
		public PrivacyViewController (IntPtr handle) : base(handle)
		{
			Initialize ();
		}

		[Export ("initWithCoder:")]
		public PrivacyViewController (NSCoder coder) : base(coder)
		{
			Initialize ();
		}

		public PrivacyViewController () : base ("PrivacyView", NSBundle.MainBundle)
		{
			Initialize ();
		}


		/// <summary>
		/// Each of the three constructors calls this, so every instance gets its own toolbar list
		/// and Name however it is created.
		/// </summary>
		void Initialize ()
		{
			if (_resourceInstance == null)
				_resourceInstance = HPResourceInstance.Abstractions.ResourceModule.GetRegisteredInstance (HPResourceInstance.Abstractions.ResourceModuleId.EASYSTART);//EASYSTART = 36
			PrivacyToolbarItems = new List<ToolbarItem> ();
			PrivacyToolbarItems.Add (ToolbarItem.Navigation);
			PrivacyToolbarItems.Add (ToolbarItem.Home);
			PrivacyToolbarItems.Add (ToolbarItem.NSToolbarSpaceItem);
			PrivacyToolbarItems.Add (ToolbarItem.NSToolbarFlexibleSpaceItem);
			PrivacyToolbarItems.Add (ToolbarItem.Title);
			PrivacyToolbarItems.Add (ToolbarItem.NSToolbarFlexibleSpaceItem);
			PrivacyToolbarItems.Add (ToolbarItem.NSToolbarSpaceItem);
			PrivacyToolbarItems.Add (ToolbarItem.NSToolbarSpaceItem);
			PrivacyToolbarItems.Add (ToolbarItem.NSToolbarSpaceItem);
			this.Name = _resourceInstance.GetString ("PrivacySettings");
		}
		#endregion

		#region Override Methods
		/// <summary>
		/// Views will appear.
		/// </summary>
		public override void ViewWillAppear ()
		{
			base.ViewWillAppear ();
			TitleText.StringValue = _resourceInstance.GetString ("PrivacySettings_DataCollectionTitle.Text");
			PrivacyDescription.StringValue = _resourceInstance.GetString ("PrivacySettings_DataCollectionDesc_EasyStart.Text");
			// Keeps the point size already set on the control and swaps only the typeface; each
			// link button below follows the same pattern.
			PrivacyDescription.Font = NSFont.FromFontName ("HPSimplified-Regular", PrivacyDescription.Font.PointSize); 
			PrivacyButton.Title = _resourceInstance.GetString ("PrivacySettings_PrivacyLink.Content");
			PrivacyButton.Font = NSFont.FromFontName ("HPSimplified-Regular", PrivacyButton.Font.PointSize); 
			EULAButton.Title = _resourceInstance.GetString ("PrivacySettings_EULA.Content");
			EULAButton.Font = NSFont.FromFontName ("HPSimplified-Regular", EULAButton.Font.PointSize); 
			TermsOfUseButton.Title = _resourceInstance.GetString ("PrivacySettings_TOU.Content");
			TermsOfUseButton.Font = NSFont.FromFontName ("HPSimplified-Regular", TermsOfUseButton.Font.PointSize); 
			ManagePersonalizedPromotionsButton.Hidden = false;
			ManagePersonalizedPromotionsButton.Title = _resourceInstance.GetString ("PrivacySettings_ManagePrivacyLink.Content");
			if (!_linkHandlersAdded) {
			_linkHandlersAdded = true;
			PrivacyButton.HyperLink_Click += (sender, e) =>
            {
                NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl ("http://www.vendor.example/go/privacy"));
            };
			EULAButton.HyperLink_Click += (sender, e) => 
            {
				NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl ("http://www.vendor.example/go/sweula"));
			};
			TermsOfUseButton.HyperLink_Click += (sender, e) =>
            {
				// Unlike the two links above, this address comes from a per-server conventions
				// singleton and is read when the click happens, not when the handler is attached.
				NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl (IXVEVO.ExtensionsVm.Conventions.CommonConventionsPerServer.Singleton.TOU_HYPERLINK));
			};

			ManagePersonalizedPromotionsButton.HyperLink_Click += (sender, e) =>
            {
				// Stays inside the app: the base controller's navigation handler is asked to show
				// the personal info page instead of opening a browser.
				HandleNavigationCommand(this, new NavigationCommandArgs(PageId.PersonalInfo, false, null));
			};
			}
		}
		#endregion

		#region Outlets
		[Outlet]
		HyperLinkButton EULAButton { get; set; }

		[Outlet]
		HyperLinkText ManagePersonalizedPromotionsButton { get; set; }

		[Outlet]
		HyperLinkButton PrivacyButton { get; set; }

		[Outlet]
		NSTextField PrivacyDescription { get; set; }

		[Outlet]
		HyperLinkButton TermsOfUseButton { get; set; }

		[Outlet]
		NSTextField TitleText { get; set; }

		/// <summary>
		/// Disposes each outlet that is still set and then clears it, so a repeated call skips
		/// everything; the outlets cannot be used after this runs.
		/// </summary>
		void ReleaseDesignerOutlets ()
		{
			if (EULAButton != null) {
				EULAButton.Dispose ();
				EULAButton = null;
			}

			if (ManagePersonalizedPromotionsButton != null) {
				ManagePersonalizedPromotionsButton.Dispose ();
				ManagePersonalizedPromotionsButton = null;
			}

			if (PrivacyButton != null) {
				PrivacyButton.Dispose ();
				PrivacyButton = null;
			}

			if (PrivacyDescription != null) {
				PrivacyDescription.Dispose ();
				PrivacyDescription = null;
			}

			if (TermsOfUseButton != null) {
				TermsOfUseButton.Dispose ();
				TermsOfUseButton = null;
			}

			if (TitleText != null) {
				TitleText.Dispose ();
				TitleText = null;
			}
		}
		#endregion
	}
}
