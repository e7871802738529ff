/*
 * Copies a stored FunctionTile's display and behaviour values into read-only properties once, at
 * construction. It also keeps two user flags that notify bindings when they change.
 */
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.Logger;

namespace IXVEVO.ExtensionViewModels
{
    /// <summary>
    /// One tile of the personalize page: what the stored tile shows, and whether the user turned
    /// it on or off.
    /// </summary>
    public class FunctionTileVm : BindableBase
    {
        private bool _isFeatureChangedByUser;
        /// <summary>
        /// Both flags start false, and nothing here ties them to IsFeatureEnabledByDefault, so the
        /// default and the user's choice stay separate values.
        /// </summary>
        private bool _isFeatureEnabledByUser;

        /// <summary>
        /// The tile must not be null, because every property is read from it without a check.
        /// </summary>
        public FunctionTileVm(FunctionTile tile, ILogHelper logger)
        {
            // Values are copied at construction, so later changes to the tile object are not
            // reflected here.
            SortId = tile.SortId;
            IsFeatureEnabledByDefault = tile.IsFeatureEnabledByDefault;
            ResourceId = tile.ResourceId;
            IsService = tile.IsService;
            HidePerRegion = tile.HidePerRegion;
            HideInPersonalize = tile.HideInPersonalize;
            Title = tile.Title;
            Description = tile.Description;
            TileColor = tile.TileColor;
            TileGlyph = tile.TileGlyph;
            TileImage = tile.TileImage;
            TextColor = tile.TextColor;
        }

        public string SortId { get; }

        public bool IsFeatureEnabledByDefault { get; }

        public string ResourceId { get; }

        public bool IsService { get; }

        public bool HidePerRegion { get; }

        public bool HideInPersonalize { get; }

        public string Title { get; }

        public string Description { get; }

        public string TileColor { get; }

        public string TileGlyph { get; }

        public bool TileImage { get; }

        public string TextColor { get; }

        public bool IsFeatureChangedByUser
        {
            get { return _isFeatureChangedByUser; }
            set { SetProperty(ref _isFeatureChangedByUser, value); }
        }

        public bool IsFeatureEnabledByUser
        {
            get { return _isFeatureEnabledByUser; }
            set { SetProperty(ref _isFeatureEnabledByUser, value); }
        }
    }
}
