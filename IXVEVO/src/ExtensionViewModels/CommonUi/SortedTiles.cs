/*
 * Holds an XML-serializable, ordered list of feature tiles and each tile's on/off state.
 * XmlSerializer writes SortedTiles as the Root element, with each tile as a Tile child whose
 * stored settings are XML attributes; display fields marked XmlIgnore are not stored. A tile's
 * effective toggle is worked out on every read: it uses the user's choice if one was recorded, and
 * the tile's default otherwise. The setter records a user choice only when the value actually
 * changes. The copy constructor builds a new list of cloned tiles, and GetTile looks up a single
 * tile by SortId.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace IXVEVO.ExtensionViewModels.CommonUi
{
    /// <summary>
    /// Serializable list of feature tiles in their sort order.
    /// </summary>
    [XmlRoot("Root")]
    public class SortedTiles
    {
        [XmlElement("Version")]
        public string Version { get; set; }

        [XmlElement("SortType")]
        public SortType SortType { get; set; }

        [XmlElement("DefaultSortOrder")]
        public string DefaultSortOrder { get; set; }

        [XmlArray("Tiles")]
        [XmlArrayItem("Tile")]
        public List<FunctionTile> Tiles { get; set; }

        public override string ToString()
        {
            var bld = new StringBuilder();
            bld.Append(string.Format("SortedTiles: ({0}):({1}) : ", Version, this.SortType));
            // Tiles may be null after default construction or deserialization. Tiles with
            // IsToggleHidden set are left out of the id list.
            if (Tiles != null)
            {
                foreach (var tile in Tiles)
                {
                    if (!tile.IsToggleHidden)
                    {
                        bld.Append(tile.SortId + ", ");
                    }
                }
            }
            return bld.ToString();
        }

        public SortedTiles()
        {
        }

        public SortedTiles(SortedTiles fromOldTiles)
        {
            // A null source leaves every property at its default, so Tiles stays null rather than
            // empty.
            if (fromOldTiles == null)
            {
                return;
            }

            Version = fromOldTiles.Version;
            this.SortType = fromOldTiles.SortType;
            DefaultSortOrder = fromOldTiles.DefaultSortOrder;
            Tiles = new List<FunctionTile>();
            if (fromOldTiles.Tiles != null)
            {
                foreach (var tile in fromOldTiles.Tiles)
                {
                    // Clone keeps the default state and display fields but not
                    // IsFeatureChangedByUser, IsFeatureEnabledByUser or IsToggleHidden, so each
                    // copied tile's toggle follows its default. A null entry stays null.
                    Tiles.Add(FunctionTile.Clone(tile));
                }
            }
        }

        public FunctionTile GetTile(string sortId)
        {
            if (Tiles != null && Tiles.Any())
            {
                var matches = Tiles.Where(t => t.SortId == sortId);
                // Only a unique match is returned. For SortIds "a", "b", "a", GetTile("a") finds
                // two matches and returns null, as does an id with no match.
                if (matches != null && matches.Count() == 1)
                {
                    return matches.First();
                }
            }
            return null;
        }
    }

    /// <summary>
    /// A single feature tile and its enabled state.
    /// </summary>
    [XmlType("Tile")]
    public class FunctionTile
    {
        /// <summary>
        /// The getter rewrites this backing value on every read of IsToggleEnabled, so it only
        /// holds the last computed state.
        /// </summary>
        private bool _isToggleEnabled;

        [XmlAttribute]
        public string SortId { get; set; }

        [XmlAttribute]
        public bool IsFeatureEnabledByDefault { get; set; }

        /// <summary>
        /// With DefaultValue(false), XmlSerializer omits the attribute when the value is false, and
        /// a missing attribute reads back as false.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(false)]
        public bool IsFeatureChangedByUser { get; set; }

        [XmlAttribute]
        public bool IsFeatureEnabledByUser { get; set; }

        [XmlAttribute]
        public string ResourceId { get; set; }

        [XmlAttribute]
        [DefaultValue(false)]
        public bool IsService { get; set; }

        [XmlAttribute]
        [DefaultValue(false)]
        public bool HidePerRegion { get; set; }

        [XmlAttribute]
        [DefaultValue(false)]
        public bool HideInPersonalize { get; set; }

        /// <summary>
        /// The display fields below are not serialized, so after deserialization they stay unset
        /// until assigned, for example through the constructor.
        /// </summary>
        [XmlIgnore]
        public string Title { get; set; }

        [XmlIgnore]
        public string Description { get; set; }

        [XmlIgnore]
        public string TileColor { get; set; }

        [XmlIgnore]
        public string TileGlyph { get; set; }

        [XmlIgnore]
        public bool TileImage { get; set; }

        [XmlIgnore]
        public string TextColor { get; set; }

        [XmlIgnore]
        public bool IsToggleHidden { get; set; }

        [XmlIgnore]
        public bool IsToggleEnabled
        {
            get
            {
                // Example: a tile with default ON and no user change reads ON. After setting it
                // OFF, IsFeatureChangedByUser is true and the getter returns the user's OFF, even
                // though the default is ON.
                if (IsFeatureChangedByUser)
                {
                    _isToggleEnabled = IsFeatureEnabledByUser;
                }
                else
                {
                    _isToggleEnabled = IsFeatureEnabledByDefault;
                }
                return _isToggleEnabled;
            }
            set
            {
                // The comparison is against the current value, recomputed by the getter.
                // Setting the same value as the current one records no user choice.
                if (value != IsToggleEnabled)
                {
                    // Once a choice is recorded, IsFeatureChangedByUser is never cleared here.
                    // Setting the toggle back to the default value stores it as a user choice
                    // rather than returning to following the default.
                    IsFeatureEnabledByUser = value;
                    IsFeatureChangedByUser = true;
                    _isToggleEnabled = value;
                }
            }
        }

        public FunctionTile()
        {
        }

        public FunctionTile(string sortId, bool isEnabled, string resourceId = null, bool isService = false, bool hidePerRegion = false, bool hideInPersonalize = false, string localizedTitle = null, string localizedDescription = null, string tileColor = null, string tileGlyph = null, bool tileImage = false, string textColor = null)
        {
            SortId = sortId;
            // isEnabled sets only the default state. The user flags start false, so the toggle
            // follows this value until a user change.
            IsFeatureEnabledByDefault = isEnabled;
            ResourceId = resourceId;
            IsService = isService;
            HidePerRegion = hidePerRegion;
            HideInPersonalize = hideInPersonalize;
            Title = localizedTitle;
            Description = localizedDescription;
            TileColor = tileColor;
            TileGlyph = tileGlyph;
            TileImage = tileImage;
            TextColor = textColor;
        }

        public override string ToString()
        {
            // Toggle shows the derived IsToggleEnabled, while byDefault and byUser show the two
            // stored values it is chosen from.
            return "FunctionTile:(" + SortId + "):(Toggle:" + (IsToggleEnabled ? "ON" : "OFF") + ") resId:" + ResourceId + " title:" + Title + " desc:" + Description + " " +
                string.Format("byDefault:{0} typeIsService:{1} HidePerRegion:{2} hidePers:{3} ", IsFeatureEnabledByDefault ? "ON" : "OFF", IsService, HidePerRegion, HideInPersonalize) +
                "byUser:" + (IsFeatureEnabledByUser ? "ON" : "OFF") + " " + (IsToggleHidden ? "Hide" : "Show");
        }

        public static FunctionTile Clone(FunctionTile t)
        {
            if (t == null)
            {
                return null;
            }
            return new FunctionTile(t.SortId, t.IsFeatureEnabledByDefault, t.ResourceId, t.IsService, t.HidePerRegion, t.HideInPersonalize, t.Title, t.Description, t.TileColor, t.TileGlyph, t.TileImage, t.TextColor);
        }
    }
}
