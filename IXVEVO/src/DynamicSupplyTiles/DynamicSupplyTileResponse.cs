/*
 * Holds the display data for one supply tile: name, colours, icon location and text, plus a local
 * icon path and a raw JSON string that the constructor does not set.
 */
namespace IXVEVO.DynamicSupplyTiles
{
    public class DynamicSupplyTileResponse
    {
        public DynamicSupplyTileResponse(string name, string backgroundColor, string iconUrl, string tileText, string tileTextColor)
        {
            Name = name;
            BackgroundColor = backgroundColor;
            IconUrl = iconUrl;
            TileText = tileText;
            TileTextColor = tileTextColor;
            // LocalIconUrl starts out equal to the remote IconUrl; its setter lets a local path
            // replace it later.
            LocalIconUrl = IconUrl;
        }

        public string Name { get; set; }

        public string BackgroundColor { get; set; }

        public string IconUrl { get; set; }

        public string TileText { get; set; }

        public string TileTextColor { get; set; }

        public string LocalIconUrl { get; set; }

        public string DynamicSupplyTileJsonString { get; set; }

        public override string ToString()
        {
            // Only the name, colours and text are included; the icon URLs and the JSON string are
            // left out.
            return $"Name:{Name} BackgroundColor:{BackgroundColor} TileText:{TileText} TileTextColor:{TileTextColor}";
        }
    }
}
