namespace IXVEVO.ExtensionsVm.IppPrintVm.Abstractions
{
    /// <summary>
    /// What is printed; saved settings that name neither read as Photo.
    /// </summary>
    public enum PrintingJobType
    {
        Photo,
        Document,
    }

    /// <summary>
    /// Values of the IPP orientation-requested attribute (RFC 8011): the print job sends the
    /// number itself. Auto is "none", the printer chooses.
    /// </summary>
    public enum OrientationSupported
    {
        Portrait = 3,
        LandScape = 4,
        Auto = 7,
    }

    /// <summary>
    /// Values of the IPP print-quality attribute (RFC 8011): the print job sends the number itself.
    /// </summary>
    public enum PrintQualitySupported
    {
        Draft = 3,
        Normal = 4,
        High = 5,
    }

    /// <summary>
    /// Choices for holding a job at the printer until the user releases it there.
    /// </summary>
    public enum PrivatePickupMode
    {
        Invalid,
        Off,
        On,
        Required,
        ReleaseFromStorage,
        ReleaseNow,
        SavePrint,
    }

    public enum PrintServicePhotoSize
    {
        psFullPage,
        ps3x5,
        ps4x6,
        ps5x7,
        ps8x10,
    }

    /// <summary>
    /// The colour modes of ColorModeMapping ("auto", "color", "monochrome").
    /// </summary>
    public enum PrintColorMode
    {
        Auto,
        Color,
        Monochrome,
    }
}
