using System;

namespace IXVEVO.ExtensionViewModels.CommonUi
{
    /// <summary>
    /// Passed to a ShellBackEventOverrideHandler when the back button is overridden.
    /// </summary>
    public class BackEventOverrideArgs : EventArgs
    {
    }
}
