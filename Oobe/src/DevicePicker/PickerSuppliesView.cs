/*
 * Root view type that PickerSuppliesViewController's View property casts to; both native
 * constructors call an Initialize whose body is empty.
 */
using System;
using AppKit;
using Foundation;

namespace DevicePicker
{
    [Register("PickerSuppliesView")]
    public class PickerSuppliesView : NSView
    {
        public PickerSuppliesView(IntPtr handle) : base(handle)
        {
            Initialize();
        }
        [Export("initWithCoder:")]
        public PickerSuppliesView(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        #region Private Methods
        private void Initialize()
        {
            
        }
        #endregion
    }
}
