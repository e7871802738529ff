/*
 * Root view type registered for native creation; both constructors call an Initialize whose body
 * is empty.
 */
using System;
using AppKit;
using Foundation;

namespace DevicePicker
{
    [Register("PickerView")]
    public class PickerView : NSView
    {
        public PickerView(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public PickerView(NSCoder coder) : base(coder)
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
