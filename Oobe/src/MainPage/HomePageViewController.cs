/*
 * Home page controller with a centred toolbar title and a restart button. Initialize names the
 * page, sets the toolbar layout and sets MainPageInitialized. Each ViewWillAppear gives the
 * restart button its localized title and font. A click raises a navigation command for
 * PageId.StartRest through the base controller.
 */
using AppKit;
using Foundation;
using Gotham_Common;
using Gotham_CustomControls;
using Gotham_Mac;
using IXVEVO.ExtensionViewModels.CommonUi;
using System.Collections.Generic;
using static System.Guid;

namespace MainPage
{
    [Register("HomePageViewController")]
    public class HomePageViewController : BaseViewController
    {
        public HomePageViewController(System.IntPtr handle) : base(handle)
        {
            Initialize();
        }
        //explicit constructor for xibs, called from Appkit (explicit calling)
        [Export("initWithCoder:")]
        public HomePageViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        private void Initialize()
        {
            Name = AppName;
            // A flexible space on each side keeps the title centred in the toolbar.
            ToolbarItems = new List<ToolbarItem>
            {
                ToolbarItem.NSToolbarFlexibleSpaceItem,
                ToolbarItem.Title,
                ToolbarItem.NSToolbarFlexibleSpaceItem
            };
            MainPageInitialized = true;
        }

        /// <summary>
        /// The selector "Restart_Click:" must match the action name connected in the xib.
        /// </summary>
        [Action("Restart_Click:")]
        private void Restart_Click(NSObject sender)
        {
            RaiseNavigationCommandEvent(PageId.StartRest);
        }

        public HomePageViewController() : base("NSView", NSBundle.MainBundle)
        {
            Initialize();
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();
            // Strings come from the resource module registered under Gotham_Main.
            var resourceInstance = HPResourceInstance.Abstractions.ResourceModule.GetRegisteredInstance(HPResourceInstance.Abstractions.ResourceModuleId.Gotham_Main);
            RestartBtn.Title = resourceInstance.GetString("RestartBtn.Content");
            // Only the typeface changes; the button keeps its current point size.
            RestartBtn.Font = NSFont.FromFontName("HPSimplified-Regular", RestartBtn.Font.PointSize);
        }

        [Outlet]
        PrimaryButton RestartBtn { get; set; }

        /// <summary>
        /// Disposes the restart button outlet and clears it. A second call does nothing.
        /// </summary>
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
