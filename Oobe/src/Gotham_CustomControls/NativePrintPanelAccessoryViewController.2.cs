/*
 * Adds an auto-rotate checkbox as an accessory in the print panel. The checkbox state is kept in
 * the key-value observable AutoRotateValue. Each click, and the stored value applied when the view
 * loads, is passed to HandleAutoRotateChange, which NativePrintHelper sets before adding the
 * controller to the panel. The controller also supplies a summary item and declares that the
 * preview depends on the auto-rotate key path.
 */
using System;

using AppKit;
using CoreGraphics;
using Foundation;
using IXVEVO.Jarvis.SysUtils;
using HPResourceInstance.Abstractions;

namespace Gotham_CustomControls
{
    [Register("NativePrintPanelAccessoryViewController")]
    public class NativePrintPanelAccessoryViewController : NSViewController, INSPrintPanelAccessorizing
    {
        /// <summary>
        /// Must be set before the view loads, since LoadView and clicks call it with no null check.
        /// </summary>
        public Action<bool> HandleAutoRotateChange;
        /// <summary>
        /// Defaults to true, so the checkbox starts checked and the first callback reports true.
        /// </summary>
        bool _autoRotateValue = true;

        /// <summary>
        /// Static: fetched on the first construction and shared by every instance after that.
        /// </summary>
        static IResourceInstance _resourceInstance;
        NSPrintInfo CurrentPrintInfo;
        string keyAutoRotateValue = "AutoRotateValue";

        [Export("AutoRotateValue")]
        public bool AutoRotateValue
        {
            get
            {
                return _autoRotateValue;
            }
            set
            {
                // The update is bracketed by change notifications so key-value observers of
                // AutoRotateValue see the new value.
                WillChangeValue(this.keyAutoRotateValue);
                this._autoRotateValue = value;
                DidChangeValue(this.keyAutoRotateValue);
            }
        }

        public NativePrintPanelAccessoryViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public NativePrintPanelAccessoryViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        public NativePrintPanelAccessoryViewController() : base("NativePrintPanelAccessoryView", NSBundle.MainBundle)
        {
            Initialize();
        }

        void Initialize()
        {
            if (_resourceInstance == null)
            {
                _resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.MacApp);
            }
        }

        [Outlet]
        NSButton AutoRotateCheckbox { get; set; }

        public override void LoadView()
        {
            base.LoadView();
            CurrentPrintInfo = NSPrintInfo.SharedPrintInfo;
            Title = SystemInfoStatic.GetAppName();

            this.AutoRotateCheckbox.Title = _resourceInstance.GetString("AutoRotateButton.Content");

            // Pushes the stored value into the checkbox and also calls the callback, so the print
            // view receives the initial value when the panel loads.
            SetAutoRotateCheckboxValue(AutoRotateValue);
        }

        void SetAutoRotateCheckboxValue(bool cbValue)
        {
            NSCellStateValue state = cbValue ? NSCellStateValue.On : NSCellStateValue.Off;
            AutoRotateCheckbox.State = state;
            HandleAutoRotateChange(AutoRotateValue);
        }

        [Action("AutoRotate_Clicked:")]
        void AutoRotate_Clicked (Foundation.NSObject sender) {
            NSButton checkBox = (NSButton)sender;
            // Any state other than Off, including Mixed, counts as checked.
            this.AutoRotateValue = checkBox.State != NSCellStateValue.Off;
            HandleAutoRotateChange(AutoRotateValue);
        }

        [Export("localizedSummaryItems")]
        public NSDictionary[] LocalizedSummaryItems()
        {
            // One summary entry, keyed by the auto-rotate key name.
            return new NSDictionary[]
            {
                new NSDictionary(keyAutoRotateValue, "Otto RotoTater")
            };
        }

        [Export("keyPathsForValuesAffectingPreview")]
        public NSSet KeyPathsForValuesAffectingPreview()
        {
            // Points the panel at the auto-rotate key under representedObject as the value that
            // affects the preview.
            return new NSSet("representedObject." + keyAutoRotateValue);
        }

        /// <summary>
        /// Frees the designer outlets.
        /// </summary>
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
