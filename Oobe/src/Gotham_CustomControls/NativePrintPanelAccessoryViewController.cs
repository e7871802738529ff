/*
 * Supplies a print panel accessory that adds an auto-rotate checkbox to the macOS print panel. The
 * checkbox state is held in the KVO-compliant AutoRotateValue. Both at view load and on each
 * click, the state is pushed to the owner through HandleAutoRotateChange. It also supplies the
 * summary items and preview key paths that the INSPrintPanelAccessorizing protocol asks for.
 */
using System;
using AppKit;
using Foundation;

using HPResourceInstance.Abstractions;
using ObjCRuntime;

namespace Gotham_CustomControls
{
    [Register("NativePrintPanelAccessoryViewController")]
    public class NativePrintPanelAccessoryViewController : AppKit.NSViewController, INSPrintPanelAccessorizing
    {
        /// <summary>
        /// Must be assigned before the view loads or the checkbox is clicked, because both paths
        /// invoke it without a null check.
        /// </summary>
        public Action<bool> HandleAutoRotateChange;

        /// <summary>
        /// Static, so it is resolved once and shared by every instance.
        /// </summary>
        private static IResourceInstance _resourceInstance;

        NSPrintInfo CurrentPrintInfo;

        /// <summary>
        /// Defaults to true, so the checkbox starts checked unless a value is set before LoadView.
        /// </summary>
        private bool _autoRotateValue = true;
        string keyAutoRotateValue = "AutoRotateValue";

        [Export("AutoRotateValue")]
        public bool AutoRotateValue
        {
            get { return _autoRotateValue; }
            set
            {
                // The will/did change calls let KVO observers, such as the panel's preview key
                // path, see the new value.
                this.WillChangeValue(keyAutoRotateValue);
                _autoRotateValue = value;
                this.DidChangeValue(keyAutoRotateValue);
            }
        }

        [Outlet]
        NSButton AutoRotateCheckbox { get; set; }

        public NativePrintPanelAccessoryViewController (IntPtr handle) : base (handle)
		{
            Initialize();
		}

        [Export ("initWithCoder:")]
        public NativePrintPanelAccessoryViewController (NSCoder coder) : base (coder)
		{
            Initialize();
		}

        /// <summary>
        /// Loads the "NativePrintPanelAccessoryView" nib from the main bundle.
        /// </summary>
        public NativePrintPanelAccessoryViewController() : base("NativePrintPanelAccessoryView", NSBundle.MainBundle)
        {
            Initialize();
        }

        void Initialize()
        {
            if(_resourceInstance == null)
                _resourceInstance = HPResourceInstance.Abstractions.ResourceModule.GetRegisteredInstance(HPResourceInstance.Abstractions.ResourceModuleId.SmartUltron);
        }

        /// <summary>
        /// After the nib loads, sets the title and localized checkbox label, then syncs the
        /// checkbox to AutoRotateValue and notifies the owner.
        /// </summary>
        public override void LoadView()
        {
            base.LoadView();
            CurrentPrintInfo = NSPrintInfo.SharedPrintInfo;

            this.Title = IXVEVO.Jarvis.SysUtils.SystemInfoStatic.GetAppName();
            AutoRotateCheckbox.Title = _resourceInstance.GetString("AutoRotateButton.Content");

            SetAutoRotateCheckboxValue(AutoRotateValue);
        }

        void SetAutoRotateCheckboxValue(bool cbValue)
        {
            var val = (cbValue) ? NSCellStateValue.On : NSCellStateValue.Off;
            this.AutoRotateCheckbox.State = val;
            this.HandleAutoRotateChange(this.AutoRotateValue);
        }
        
        [Export("localizedSummaryItems")]
        public NSDictionary[] LocalizedSummaryItems()
        {
            return new NSDictionary[]{ new NSDictionary(keyAutoRotateValue, "Otto RotoTater") };
        }

        [Export("keyPathsForValuesAffectingPreview")]
        public NSSet KeyPathsForValuesAffectingPreview()
        {
            return new NSSet(new[] {"representedObject." + keyAutoRotateValue });
        }

        [Action("AutoRotate_Clicked:")]
        void AutoRotate_Clicked(NSObject sender)
        {
            // Any state other than Off, including mixed, counts as on.
            AutoRotateValue = ((NSButton)sender).State != NSCellStateValue.Off;
            this.HandleAutoRotateChange(this.AutoRotateValue);
        }

        void ReleaseDesignerOutlets()
        {
            if (AutoRotateCheckbox != null)
            {
                AutoRotateCheckbox.Dispose();
                AutoRotateCheckbox = null;
            }
        }
    }
}
