using System;
using AppKit;
using Foundation;

namespace Oobe
{
    /// <summary>
    /// OOBE view for our wizard
    /// </summary>
	[Register("OobeWizardView")]
	public class OobeWizardView : NSView
    {
		public OobeWizardView(IntPtr handle) : base(handle)
        {
            Initialize();
        }

		[Export("initWithCoder:")]
        public OobeWizardView(NSCoder coder) : base (coder)
        {
			Initialize();
        }

        private void Initialize()
        {
        }
    }
}
