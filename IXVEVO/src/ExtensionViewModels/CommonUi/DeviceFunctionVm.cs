/*
 * Holds the display state of one tile. The constructor copies colours, image flag and lock state
 * from the app item, while opacity, association and separator are read live from the app item and
 * the current device. When the tiles are built again for another printer, UpdateFrom takes the new
 * device and the rebuilt tile's command, flags and look. It then raises change notices for
 * association and opacity, which depend on the device and have no setters. UpdateTile sets image,
 * text and colours through SetProperty, so only values that differ notify the views.
 */
using System;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.Logger;

namespace IXVEVO.ExtensionViewModels.CommonUi
{
    /// <summary>
    /// One tile of the home page or of a master list: the app item it shows, the command and page it
    /// opens, and how it looks for the current printer. A tile that its item greys when the printer
    /// is not on this computer (or there is none) is shown half transparent.
    /// </summary>
    public class DeviceFunctionVm : BindableBase, IDeviceFunctionVm
    {
        /// <summary>
        /// Opacity values that the views bind as strings; a greyed tile is drawn at 0.4.
        /// </summary>
        private const string OPAQUE = "1";
        private const string GREYED = "0.4";

        private readonly ILogHelper _logger;
        private readonly bool _isPhone;
        private DeviceDataContract _device;
        private Uri _icon;
        private string _title;
        private string _tileColor;
        private string _textColor;
        private bool _tileImage;
        private bool _attentionFlag;
        /// <summary>
        /// A tile starts enabled until UpdateFrom or a caller sets otherwise.
        /// </summary>
        private bool _enabled = true;
        private bool _isLocked;
        private string _foreground;

        public DeviceFunctionVm(Uri icon, string title, IExtensionCommand command, AppItem appItem, PageId pageId, string sortId, DeviceDataContract device, bool isPhone, ILogHelper logger)
        {
            _icon = icon;
            _title = title;
            Command = command;
            AppItem = appItem;
            PageId = pageId;
            SortId = sortId;
            _device = device;
            _isPhone = isPhone;
            _logger = logger;
            // A null app item leaves both colours null and the image and lock flags false.
            _tileColor = appItem?.TileColorString;
            _textColor = appItem?.TextColorString;
            _tileImage = appItem?.TileImageValue ?? false;
            _isLocked = appItem?.IsLocked ?? false;
        }

        public Uri Icon => _icon;

        public string Title => _title;

        public IExtensionCommand Command { get; set; }

        public AppItem AppItem { get; }

        public PageId PageId { get; }

        public string SortId { get; }

        public string TileGlyph => AppItem?.TileGlyphString;

        public bool IsAssociated => _device?.IsAssociated ?? false;

        /// <summary>
        /// Tiles are square; a phone shows them smaller.
        /// </summary>
        public int TileWidth => _isPhone ? 100 : 150;

        public int TileHeight => TileWidth;

        /// <summary>
        /// Half the tile width: 50 on a phone, 75 otherwise, and the image is square like the tile.
        /// </summary>
        public int ImageWidth => TileWidth / 2;

        public int ImageHeight => ImageWidth;

        public string TileOpacity
        {
            get
            {
                if (AppItem == null)
                {
                    return OPAQUE;
                }
                // Each case needs both the device condition and the app item's own flag. For
                // example, an associated printer that is offline greys only a tile whose item sets
                // GreyTitleIfOfflineDevice; a tile with no app item stays opaque.
                var greyed = (_device == null && AppItem.GreyTileIfNoDevice)
                             || (_device != null && !_device.IsAssociated && AppItem.GreyTitleIfNotAssociated)
                             || (_device != null && !_device.IsOnline && AppItem.GreyTitleIfOfflineDevice);
                return greyed ? GREYED : OPAQUE;
            }
        }

        public bool AttentionFlag
        {
            get { return _attentionFlag; }
            set { SetProperty(ref _attentionFlag, value); }
        }

        public bool EnableSeparator => AppItem?.ShowSeparatorLine ?? false;

        public string TileColor => _tileColor;

        public bool TileImage
        {
            get { return _tileImage; }
            set { SetProperty(ref _tileImage, value); }
        }

        public string TextColor => _textColor;

        public bool Enabled
        {
            get { return _enabled; }
            set { SetProperty(ref _enabled, value); }
        }

        public string Foreground
        {
            get { return _foreground; }
            set { SetProperty(ref _foreground, value); }
        }

        public bool GreyTitleIfOfflineDevice => AppItem?.GreyTitleIfOfflineDevice ?? false;

        public bool IsLocked
        {
            get { return _isLocked; }
            set { SetProperty(ref _isLocked, value); }
        }

        /// <summary>
        /// Takes the state of the same tile built again for the printer now current.
        /// </summary>
        public void UpdateFrom(IDeviceFunctionVm other, DeviceDataContract device)
        {
            // The device is stored before the notices below, so IsAssociated and TileOpacity are
            // read against the new printer; with a null other, only the device changes.
            _device = device;
            if (other != null)
            {
                Command = other.Command;
                AttentionFlag = other.AttentionFlag;
                Enabled = other.Enabled;
                IsLocked = other.IsLocked;
                UpdateTile(other.TileImage, other.Icon, other.Title, other.TileColor, other.TextColor);
            }
            // These two are computed from _device and have no setter, so they are announced by
            // hand.
            OnPropertyChanged(nameof(IsAssociated));
            OnPropertyChanged(nameof(TileOpacity));
        }

        /// <summary>
        /// Shows the tile with another image or text and colours.
        /// </summary>
        public void UpdateTile(bool isImage, Uri icon, string tileText, string tileColor, string tileTextColor)
        {
            TileImage = isImage;
            // Icon, Title, TileColor and TextColor are get-only, so their names are passed
            // explicitly; the caller member name here would be UpdateTile.
            SetProperty(ref _icon, icon, nameof(Icon));
            SetProperty(ref _title, tileText, nameof(Title));
            SetProperty(ref _tileColor, tileColor, nameof(TileColor));
            SetProperty(ref _textColor, tileTextColor, nameof(TextColor));
            // Logged whether or not any value actually changed.
            _logger?.LogInfo(LogLevel.Verbose, () => $"tile {SortId} shows {tileText}");
        }
    }
}
