using System.Threading.Tasks;
using PCLStorage;

namespace Chimera.Scan
{
  /// <summary>
  /// Only these two sources exist, so any feeder-based scan and any flatbed scan each map to
  /// exactly one value.
  /// </summary>
  public enum InputSource { Adf, Flatbed };

  /// <summary>
  /// Members take implicit values from 0 in declaration order, so the trailing comments mark
  /// positions; inserting or reordering members shifts every later number.
  /// </summary>
  public enum ScanStatus
  {
    /// <summary>
    /// OK must stay first so that a default ScanStatus reads as success.
    /// </summary>
    OK, // 0
    Connecting,
    Scanning,
    SecureScanning,
    PagesScanned,
    Canceled,
    MorePagesAvailable,
    InvalidParameter,
    ScanCommunicationFailed,
    /// <summary>
    /// The comment marks position 9; members added before this point move it.
    /// </summary>
    ScanUnreachable, // 9
    ScanInUse,
    AdfCoverOpen,
    AdfEmpty,
    AdfJammed,
    AdfPickFailure, // 14
    GeneralFailure,
    OutOfMemoryError,
    ProcessingImages,
    ESClSecured, // 18
    /// <summary>
    /// Appended last so existing numeric values stay unchanged; new statuses should also be added
    /// at the end.
    /// </summary>
    MacAdfEmpty,  // 19
    DeviceBusy,
    DeviceCanceled,
    DeviceJam,
    DeviceOutOfPaper,
    DeviceWarmup
  };

  /// <summary>
  /// All four bounds are plain ints with no enforced ordering, so callers must not assume minX
  /// &lt;= maxX or minY &lt;= maxY.
  /// </summary>
  public struct Extent
  {
    public int minX; // minimum positional offset for input on the respective memory attribute
    public int maxX; // maximum positional offset for input on the respective memory attribute
    public int minY; // minimum vertical offset for input on the respective memory attribute, (distance between the minimum vertical offset for scanning for flatbed from NOFF or ADF Sensor from NOFD)
    public int maxY; // maximum vertical offset for input on the respective memory attribute, (distance between maximum vertical offset for scanning for flatbed from OLX or ADF from OLY
  }

  // Describes the scanner capabilities. It needs to updated per device during enumeration,
  // each device may have different capabilities
  public struct ScannerCaps
  {
    /// <summary>
    /// Check hasAdf before reading any ADF field; when it is false those fields keep their
    /// defaults, and the lists may be null.
    /// </summary>
    public bool hasAdf; // Do we have an ADF
    public bool hasFlatbed; // Do we have a flatbed
    public bool hasCompressionFactorSupport;
    public AdfDuplexType duplexSupport; // For "duplex", do we have one feeder or two
    /// <summary>
    /// Res lists default to null in a struct, so an enumerator that never fills them leaves null
    /// rather than an empty list.
    /// </summary>
    public System.Collections.Generic.List<Res> supportedAdfResolutions; // supported resolutions
    public Extent extAdfSensor;       // ADF sensor geometry
    public Extent extAdfDuplex;
    public Extent extAdfInputTray; // ADF input tray geometry (affects output)
    public AdfJustification adfJustification;
    public System.Collections.Generic.List<Res> supportedFlatbedResolutions;  // supported resolutions
    public Extent extFlatbed;        // flatbed geometry
    /// <summary>
    /// Colour and grey formats are kept in separate lists, so a format must be looked up in the
    /// list that matches the colour mode.
    /// </summary>
    public System.Collections.Generic.List<DataFormat> colorDataFormats;
    public System.Collections.Generic.List<DataFormat> greyDataFormats;
    public System.Collections.Generic.List<DataType> dataTypes;
  }

  /// <summary>
  /// Interface that encapsulates platform specific scanner capabilities
  /// Note: For things like ADF status, have to retrieve it at point of use as its state can change independent of session. 
  /// </summary>
  public interface IScanner
  {
    /// <summary>
    /// Determines if an ADF is loaded.
    /// </summary>
    /// <returns> <c>false</c> if no ADF is loaded or cannot perform operation, <c>true</c> otherwise</returns>
    Task<bool> IsAdfLoaded();

    /// <summary> Gets or sets the secure tag of the scan parameters. If true, requests dual resolution from DDK (may return error if not supported) </summary>
    bool Secure { get; set; }

    /// <summary> Gets the scanned image width. 
    /// If AutoDetect is enabled, query to obtain the resolution </summary>
    int ScannedWidth { get; }

    /// <summary> Gets the scanned image height.
    /// If AutoDetect is enabled, query to obtain the resolution </summary>
    int ScannedHeight { get; }

    /// <summary>
    /// Gets image (platen or ADF) states
    /// </summary>
    /// <returns>Error codes: GeneralFailure</returns>
    Task<ScanStatus> GetAdfState();

    /// <summary> Queries compression value </summary>
    /// <returns> For low compression, it is the highest value of the range
    /// for high compression, it is the lowest value of the range 
    ///for medium compression, it is (high + low / 2) </returns>
    int BestGuessQFactor { get; }

    /// <summary> Gets the capabilities of the scanner.
    /// Query at runtime to determine capabilities of the scanner hardware
    /// and cache the result so it doesn't have to be queried again.
    /// Useful if the device hardware is removed and reinserted into the same host. </summary>
    ScannerCaps ScannerCapabilities { get; }

    /// <summary>
    /// Method to set scanner settings
    /// </summary>
    /// <returns>SCAN_S_OK, SCAN_E_INVALID_PARAMETER, SCAN_E_COMM_FAILURE, SCAN_E_DEVICE_DISCONFIGURED, SCAN_E_INDUSE, SCAN_E_GENERAL_FAILURE</returns>
    Task<ScanStatus> SetScannerParameters(ScannerParameters settings);

    /// <summary> Gets the final scan parameters </summary>
    ScannerParameters GetFinalScanParameters { get; }

    /// <summary>
    /// Starts an asynchronous scan
    /// </summary>
    Task<ScanStatus> Scan(IFile outFile, int pageCount);

    /// <summary>
    /// Cancels the current scan.
    /// </summary>
    /// <returns>SCAN_S_OK, SCAN_E_INVALID_PARAMETER, SCAN_E_COMM_FAILURE, SCAN_E_GENERAL_FAILURE</returns>
    Task<ScanStatus> CancelScan();

    /// <summary>
    /// Gets the current status of the scan
    /// </summary>
    Task<ScanStatus> GetScanStatus();

    /// <returns>SCAN_S_OK, SCAN_E_INVALID_PARAMETER, SCAN_E_COMM_FAILURE, SCAN_E_GENERAL_FAILURE</returns>
    Task<ScanStatus> WaitForIdle(int timeout);
  }

  /// <summary>
  /// The handler receives ScanStatusEventArgs, so status changes reach listeners as ScanStatus
  /// values.
  /// </summary>
  public delegate void StatusChangedEventHandler(object sender, ScanStatusEventArgs e);
}
