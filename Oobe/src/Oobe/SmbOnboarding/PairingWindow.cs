using System;

using Gotham_Common;

using AppKit;
using Foundation;

namespace Oobe.SmbOnboarding
{
    public class PairingWindow : NSWindowDelegate
    {
        readonly PairingViewController vc;

        /// <summary>
        /// Starts with an empty handler, so raising the event needs no null check.
        /// </summary>
        public event EventHandler<EventArgs> AppShouldClosingEvent = (c, d) => { };

        public PairingWindow(PairingViewController mainVc)
        {
            this.vc = mainVc;
        }

        [Export("windowShouldClose:")]
        public override bool WindowShouldClose(NSObject sender)
        {
            // Raised on every close attempt. The window stays open because false is always
            // returned.
            this.AppShouldClosingEvent(this, EventArgs.Empty);

            // We will close the app through our protocol functions, we want to review cleanup
            return (false);
        }
    }
}
