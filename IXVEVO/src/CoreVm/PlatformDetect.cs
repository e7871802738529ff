using System;
using System.Linq;
using IXVEVO.ExtensionViewModels.CommonUi;

namespace IXVEVO.CoreVm
{
    /// <summary>
    /// Wraps an extension's capabilities so an editor can look up commands by key and resolve their
    /// display text through the extension's own resource instance.
    /// </summary>
    public class ExtensionCapabilitiesVm : IExtensionCapabilitiesVm
    {
        private readonly IXVEVO.ExtensionsVm.ExtensionBase.IExtensionCapabilities _extCapabilities;
        public string KeyName { get; set;}

/// <summary>
/// Concretely implementation for extension settings, extension
/// editor may obtain additional information by command value
/// specified.
/// </summary>
/// <param name="extCapabilities"></param>
        public ExtensionCapabilitiesVm(IXVEVO.ExtensionsVm.ExtensionBase.IExtensionCapabilities extCapabilities)
        {
            _extCapabilities = extCapabilities;
            // KeyName is read once here, so it keeps the value the capabilities object had at
            // construction.
            KeyName = extCapabilities.KeyName;
        }

        public string GetTitle(IExtensionCommand command)
        {
            // Title and description both resolve a resource ID carried by the command through the
            // same resource instance, so text follows the extension's resources.
            return _extCapabilities.ResourceInstance.GetString(command.DisplayNameResId);
        }

        public string GetDescription(IExtensionCommand command)
        {
            return _extCapabilities.ResourceInstance.GetString(command.DescriptionResId);
        }

        public IExtensionCommand GetCommand(string cmd)
        {
            IExtensionCommand c = null;
            if (_extCapabilities != null)
            {
                // Matching is ordinal and case-sensitive; with duplicate keys the first command in
                // enumeration order wins, and no match yields null.
                c = _extCapabilities.Commands.Where(command => command.KeyName.Equals(cmd)).FirstOrDefault();
            }

            return c;
        }
    }

    public class ResRec
    {
        public const string eNone = "";
        public const string eSentence = "  ";
        public const string eNewLine = "\r\n";
        /// <summary>
        /// Two CRLF pairs end a line and leave one blank line.
        /// </summary>
        public const string eParagraph = "\r\n\r\n";

        public string prefix;
        public string resID;

        public AlertDetailsEnum alertDetailsNeeded;
        public IXVEVO.Jarvis.DeviceSvcs.Definitions.ProductAlertDetails alertDetails;
    }
}
