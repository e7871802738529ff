using System;

namespace IXVEVO.ExtensionViewModels.CommonUi
{
    /// <summary>
    /// Sent with IExtensionCommand.ExtensionCommandChangedEvent; Kind tells what changed.
    /// </summary>
    public class ExtensionCommandChangedEventArgs : EventArgs
    {
        public ExtensionCommandEventKind Kind { get; set; }
    }
}
