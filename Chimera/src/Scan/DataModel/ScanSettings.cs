/*
 * Defines the option sets a scan can use as enums, each member tagged with a Display attribute
 * carrying a string key, and the ScanSettings struct that bundles one chosen value per option plus
 * feature flags. The struct is marked for XML serialization with root element ScanSettings, so its
 * public fields become the stored elements.
 */
using System.Xml.Serialization;
using Chimera.ImageProcessing.DataModel;

namespace Chimera.Scan.DataModel
{
  public enum InputPaperSource { [Display("SourceADF")] AdfIfLoaded, [Display("SourceGlass")] Flatbed };

  /// <summary>
  /// Member values equal the dots per inch, so a cast gives the number directly:
  /// (int)ResolutionEnum.Dpi300 is 300.
  /// </summary>
  public enum ResolutionEnum { [Display("Dpi75")] Dpi75 = 75, [Display("Dpi150")] Dpi150 = 150, [Display("Dpi200")] Dpi200 = 200, [Display("Dpi300")] Dpi300 = 300, [Display("Dpi600")] Dpi600 = 600, [Display("Dpi1200")] Dpi1200 = 1200 };

  public enum ScanAdfFace { [Display("ADFSimplex")] Simplex, [Display("ADFDuplex")] DuplexBook };

  public enum ColorMode { [Display("ColorScan")] Color, [Display("GrayScaleScan/Text")] Gray };

  public enum ScanPageSize { [Display("PageSizeAll")] EntireAvailable, [Display("PageSizeLetter")] Letter, [Display("PageSizeA4")] A4, [Display("PageSizeLegal")] Legal, [Display("PageSize4by6")] FourBySix, [Display("PageSize5by7")] FiveBySeven };

  public enum ScanCompression { [Display("CompressionLow")] Low, [Display("CompressionMedium")] Medium, [Display("CompressionHigh")] High };

	public enum PageContent { [Display("ScanPresetDoc")]Document, [Display("ScanPresetPhoto")]Photo, [Display("MultiItem")]MultiItem, [Display("BookScan")]Book, [Display("ScanPresetIDCard")]IDCard };

  /// <summary>
  /// Has no EntireAvailable member, so ordinals are one lower than in ScanPageSize: Letter is 0
  /// here but 1 there.
  /// </summary>
  public enum MacUSBScanPageSize { [Display("PageSizeLetter")]Letter, [Display("PageSizeA4")]A4, [Display("PageSizeLegal")]Legal, [Display("PageSize4by6")]FourBySix, [Display("PageSize5by7")]FiveBySeven};

  /// <summary>
  /// Settings for scan
  /// </summary>
  [XmlRoot(ElementName = "ScanSettings")]
  public struct ScanSettings
  {
    /// <summary>
    /// Plain int in dots per inch, for example 600 from a cast of ResolutionEnum.Dpi600.
    /// </summary>
    public int Resolution;
    public ColorMode ScanColorMode;
    public ScanPageSize PageSize;
    public InputPaperSource PaperSource;
    public ScanAdfFace ScanAdfFace;
    public PageContent Content;
    public ScanCompression Compression;
    public ImageProcessSettings ProcessSettings;
    public bool DetectEdges;
    public bool IsOrientationEnabled;
    public bool IsFileNamingEnabled;
    public bool IsEnhancementEnabled;
    public bool IsAutoHealEnabled;
    public bool IsHpPlusUser;
    public bool IsMultiPageScan;
    public bool IsBookScan;
    public bool IsIDCardScan;
    public bool IsImportFlow;
    public bool IsHpSmartAdvanceUser;
    public bool IsHpSmartProUser;
    public bool FirstTimeAutoOrientSetToOff;
  }
}
