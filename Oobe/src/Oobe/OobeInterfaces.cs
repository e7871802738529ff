using AppKit;
using IXVEVO.ExtensionsVm.OobeSetup;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using System;

namespace Oobe
{
    /// <summary>
    /// Helper to store passed in arguments.
    /// </summary>
    public struct OOBE_LAUNCH_ARGS
    {
        /// <summary>
        /// Carries the setup launch context: where setup was started from, an untyped argument, and
        /// the step to continue from.
        /// </summary>
        public OobeLaunchFrom LaunchFrom;
        public object Arg;
        public string ContinueFrom;

        /// <summary>
        /// An empty ContinueFrom is the default when no resume point is given.
        /// </summary>
        public OOBE_LAUNCH_ARGS(OobeLaunchFrom launchFrom, object arg = null, string continueFrom = "")
        {
            LaunchFrom = launchFrom;
            Arg = arg;
            ContinueFrom = continueFrom;
        }
    }



    /// <summary>
    /// EventArgs for the Welcome State Control "confirm cancel" event
    /// </summary>
    public class ConfirmCancelArgs : EventArgs
    {
        /// <summary>
        /// The user's answer to the confirm-cancel prompt; it is set once, in the constructor.
        /// </summary>
        public ConfirmCancelResponse Value { get; private set; }

        public ConfirmCancelArgs(ConfirmCancelResponse value)
        {
            Value = value;
        }
    }


}
