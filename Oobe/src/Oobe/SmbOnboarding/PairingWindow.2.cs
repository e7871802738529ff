using System;
using AppKit;

namespace Oobe.SmbOnboarding
{
    /// <summary>
    /// Pairing window.
    /// </summary>
    public class PairingWindow : NSWindowDelegate
    {
        readonly PairingViewController vc;

        /// <summary>
        /// Occurs when app should closing event.
        /// </summary>
        public event EventHandler<EventArgs> AppShouldClosingEvent = (c, d) => { };

        /// <summary>
        /// Initializes a new instance of the <see cref="T:Oobe.SmbOnboarding.PairingWindow"/> class.
        /// </summary>
        /// <param name="mainVc">Main Vc.</param>
        public PairingWindow(PairingViewController mainVc)
        {
            vc = mainVc;
        }

        /// <summary>
        /// Raises the closing event instead of closing the window.
        /// </summary>
        /// <returns>Always <c>false</c>.</returns>
        /// <param name="sender">Sender.</param>
        [Foundation.Export("windowShouldClose:")]
        public override bool WindowShouldClose(Foundation.NSObject sender)
        {
            // Never returns true, so the window cannot close through its close control.
            // Subscribers decide what to do next.
            AppShouldClosingEvent(this, EventArgs.Empty);
            // Returning false keeps AppKit from closing the window.
            return false;
        }
    }
}
