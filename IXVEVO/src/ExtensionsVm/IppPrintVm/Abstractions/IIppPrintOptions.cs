/*
 * Interfaces that each pair a user-visible LocalizedName with the identifier sent to the printer
 * for one print option. Most options use a string identifier. Photo size, orientation, border-less
 * mode and private pickup use typed identifiers instead. Print quality names its value
 * PrintQualityEnum rather than IppIdentifier. Media size and photo size also carry their
 * dimensions as a RectSizeF.
 */
namespace IXVEVO.ExtensionsVm.IppPrintVm.Abstractions
{
    /// <summary>
    /// One print option offered to the user: the label shown and the value sent to the printer.
    /// The mapping classes of IppPrintVm implement one interface per option.
    /// </summary>
    public interface IIppMediaSource
    {
        string LocalizedName { get; set; }

        string IppIdentifier { get; set; }
    }

    public interface IIppMediaSize
    {
        string LocalizedName { get; set; }

        string IppIdentifier { get; set; }

        /// <summary>
        /// The dimensions of the media, kept beside the string identifier that names it.
        /// </summary>
        RectSizeF MediaSize { get; set; }
    }

    public interface IIppPhotoSize
    {
        string LocalizedName { get; set; }

        PrintServicePhotoSize IppIdentifier { get; set; }

        RectSizeF PhotoSize { get; set; }
    }

    public interface IIppMediaType
    {
        string LocalizedName { get; set; }

        string IppIdentifier { get; set; }
    }

    public interface IIppColorMode
    {
        string LocalizedName { get; set; }

        string IppIdentifier { get; set; }
    }

    public interface IIppDuplexPrinting
    {
        string LocalizedName { get; set; }

        string IppIdentifier { get; set; }
    }

    public interface IIppRangePrinting
    {
        string LocalizedName { get; set; }

        string IppIdentifier { get; set; }
    }

    public interface IIppFitPage
    {
        string LocalizedName { get; set; }

        string IppIdentifier { get; set; }
    }

    public interface IIppOrientation
    {
        string LocalizedName { get; set; }

        /// <summary>
        /// The enum's numbers are the orientation values the job sends, so Auto goes out as 7.
        /// </summary>
        OrientationSupported IppIdentifier { get; set; }
    }

    public interface IIppPrintQuality
    {
        string LocalizedName { get; set; }

        /// <summary>
        /// This is named PrintQualityEnum, not IppIdentifier, so code that works with the other
        /// options cannot read it by the same name.
        /// </summary>
        PrintQualitySupported PrintQualityEnum { get; set; }
    }

    public interface IIppBorderLessMode
    {
        string LocalizedName { get; set; }

        /// <summary>
        /// The border-less choice is a plain on/off flag rather than a keyword.
        /// </summary>
        bool IppIdentifier { get; set; }
    }

    public interface IIppPrivatePickupMode
    {
        string LocalizedName { get; set; }

        /// <summary>
        /// Invalid is the enum's first member, so an unset value reads as Invalid.
        /// </summary>
        PrivatePickupMode IppIdentifier { get; set; }
    }
}
