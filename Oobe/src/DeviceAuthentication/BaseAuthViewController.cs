namespace DeviceAuthentication
{
    using System;
    using AppKit;
    using Foundation;
    using Gotham_Common;
    using IXVEVO.ExtensionViewModels.CommonUi;
    using HPResourceInstance.Abstractions;

    /// <summary>
    /// Shared state for the device authentication dialogs: the guard that limits one-time setup to
    /// the first appearance, the view model, and a resource lookup shared by every instance.
    /// </summary>
    public class BaseAuthViewController : BaseViewController
    {
        protected bool _appeared;
        public DeviceAuthenticationVm DeviceAuthVm;
        public NSViewController Presentor;
        /// <summary>
        /// Static, so the lookup is resolved once and then shared by all authentication screens.
        /// </summary>
        protected static IResourceInstance _resourceInstance;

        public BaseAuthViewController() { Initialize(); }

        // Called when created from unmanaged code
        public BaseAuthViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }
        // Called when created directly from a XIB file
        public BaseAuthViewController(NSCoder coder) : base(coder)
        {
            Initialize();

        }
        // Call to load from the XIB/NIB file
        public BaseAuthViewController(string v, NSBundle mainBundle) : base(v, mainBundle)
        {
            Initialize();
        }

        // Shared initialization code
        private void Initialize()
        {
            // Only the first construction fetches the instance; later ones reuse it.
            if (_resourceInstance == null)
            {
                _resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.UI);
            }
        }

    }
}
