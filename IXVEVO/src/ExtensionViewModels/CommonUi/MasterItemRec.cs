namespace IXVEVO.ExtensionViewModels.CommonUi
{
    /// <summary>
    /// One item of a master list: a tile's title, page and command. An item marked to grey while
    /// the printer is offline is greyed out while its device is offline.
    /// </summary>
    public class MasterItemRec : BindableBase
    {
        private readonly bool _greyTitleIfOfflineDevice;
        private bool _isGrayedOut;

        public MasterItemRec(string title, string extension, PageId pageId, IExtensionCommand command, bool greyTitleIfOfflineDevice, bool isOnline, object deviceVm)
        {
            Title = title;
            Extension = extension;
            PageId = pageId;
            Command = command;
            DeviceVm = deviceVm;
            _greyTitleIfOfflineDevice = greyTitleIfOfflineDevice;
            UpdateGrayedOut(isOnline);
        }

        public string Title { get; }

        public string Extension { get; }

        public PageId PageId { get; }

        public IExtensionCommand Command { get; }

        public object DeviceVm { get; }

        public bool IsGrayedOut
        {
            get { return _isGrayedOut; }
            private set { SetProperty(ref _isGrayedOut, value); }
        }

        public void UpdateGrayedOut(bool isOnline)
        {
            IsGrayedOut = _greyTitleIfOfflineDevice && !isOnline;
        }
    }
}
