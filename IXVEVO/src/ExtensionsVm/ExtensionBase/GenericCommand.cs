using System;
using System.Collections.Generic;
using IXVEVO.ExtensionViewModels.CommonUi;

namespace IXVEVO.ExtensionsVm.ExtensionBase
{
    /// <summary>
    /// A command made in code rather than by an extension: its key, the page it opens and its
    /// properties. The resource ids, title and image are read from the properties under their
    /// member names; a missing property reads as null.
    /// </summary>
    public class GenericCommand : IExtensionCommand
    {
        public GenericCommand(string keyName, IDictionary<string, string> properties)
        {
            KeyName = keyName;
            CommmandPropertiesDictionary = properties ?? new Dictionary<string, string>();
        }

        public string KeyName { get; }

        public string AnalyticsLabel { get; set; }

        public string DescriptionResId => GetProperty(nameof(DescriptionResId));

        public string DisplayNameResId => GetProperty(nameof(DisplayNameResId));

        public bool IsActive { get; set; }

        public Uri ImageResourceUri
        {
            get
            {
                Uri uri;
                return Uri.TryCreate(GetProperty(nameof(ImageResourceUri)), UriKind.RelativeOrAbsolute, out uri) ? uri : null;
            }
        }

        public PageId CommandPageType { get; set; }

        public string SecondaryWindowTitle => GetProperty(nameof(SecondaryWindowTitle));

        public IDictionary<string, string> CommmandPropertiesDictionary { get; }

        public event ExecuteCallback ExecuteCallbackEvent;

        public event ExtensionCommandChangedEventHandler ExtensionCommandChangedEvent;

        public void InvokeExecuteCallBackEvent(EventArgs args)
        {
            ExecuteCallbackEvent?.Invoke(this, args);
        }

        public void InvokeExtensionCommandChangedEvent(ExtensionCommandChangedEventArgs args)
        {
            ExtensionCommandChangedEvent?.Invoke(this, args);
        }

        private string GetProperty(string name)
        {
            string value;
            return CommmandPropertiesDictionary.TryGetValue(name, out value) ? value : null;
        }
    }
}
