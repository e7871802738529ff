/*
 * Home page controller. Initialize names the page after AppName, requests a toolbar with the title
 * between two flexible spaces, and sets MainPageInitialized. Each appearance re-reads the restart
 * button's localized title from the homepage resource module. Clicking restart raises a navigation
 * command for the LPHPShareTargetId page. ReleaseDesignerOutlets disposes and nulls the single
 * outlet.
 */
using System;

using AppKit;
using Foundation;
using Gotham_Common;
using Gotham_CustomControls;

namespace MainPage
{
	[Register("HomePageViewController")]
	public class HomePageViewController : BaseViewController
	{
        public HomePageViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public HomePageViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        public HomePageViewController() : base("NSView", NSBundle.MainBundle)
        {
            Initialize();
        }

        void Initialize()
        {
            Name = AppName;

            // Equal flexible spaces on both sides keep the title centred however wide the window
            // is.
            ToolbarItems = new System.Collections.Generic.List<ToolbarItem>()
            {
                ToolbarItem.NSToolbarFlexibleSpaceItem,
                ToolbarItem.Title,
                ToolbarItem.NSToolbarFlexibleSpaceItem
            };

            MainPageInitialized = true;
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();

            var _resourceInstance = HPResourceInstance.Abstractions.ResourceModule.GetRegisteredInstance(HPResourceInstance.Abstractions.ResourceModuleId.HomepageModuleId);
            RestartBtn.Title = _resourceInstance.GetString("RestartBtn.Content");
            // Only the face changes; the point size already on the button is reused.
            RestartBtn.Font = NSFont.FromFontName("HPSimplified-Regular", RestartBtn.Font.PointSize);
        }

        [Outlet]
        PrimaryButton RestartBtn { get; set; }

        [Action("Restart_Click:")]
        void Restart_Click(NSObject sender)
        {
            RaiseNavigationCommandEvent(IXVEVO.ExtensionViewModels.CommonUi.PageId.LPHPShareTargetId);
        }

        void ReleaseDesignerOutlets()
        {
            if (RestartBtn != null)
            {
                RestartBtn.Dispose();
                RestartBtn = null;
            }
        }
	}
}
