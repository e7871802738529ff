/*
 * Fixed string values used as the category, action and label of analytics events; the strings
 * themselves are what reports show.
 */
namespace Chimera.ViewModels.Analytics
{
    /// <summary>
    /// DataAcquisitionHelper passes StartScan or AddPages as the category, depending on whether the
    /// user arrived from the home screen. ImageAutoProcessing is the category for auto-processing
    /// results.
    /// </summary>
    public class AnalyticsCategory
    {
        public const string StartScan = "Start Scan";
        public const string AddPages = "Add Pages";
        public const string Send = "Tenzing Send";
        public const string Share = "Local Share";
        public const string LocalSave = "Desktop Local Save";
        public const string Application = "Application";
        public const string ImageAutoProcessing = "Auto-X Features";
    }

    /// <summary>
    /// These values are meant to be passed in the action position of TrackEventInformation calls.
    /// </summary>
    public class AnalyticsAction
    {
        public const string ScanningDevice = "Scanning Device";
        public const string Counters = "Counters";
        public const string NumberOfShortcuts = "Number Of Shortcuts";
        public const string ScanSettings = "Scan Settings";
        public const string ShortcutType = "Shortcut Type";
        public const string PagesCaptured = "Pages Captured";
        public const string AutoXSettings = "AutoXSettings";
        public const string FilesUploaded = "Files Uploaded";
        public const string TotalJobSize = "Total Job Size";
        public const string OutputFileType = "Output File Type";
        public const string UniqueSourcesUsed = "Unique Sources Used";
        public const string CompressionLevel = "Output Compression Level";
        public const string ImageZooms = "Image Zooms";
        public const string DestinationType = "Destination Type";
        public const string InitialSendStatus = "Initial Send Status";
        public const string TotalDestinationsPerShortcut = "Total Destinations Per Shortcut";
        public const string Failures = "Failures";
        public const string OversizeJob = "Oversize Job";
        public const string Crop = "Crop";
        public const string Straighten = "Straighten";
        public const string Brightness = "Brightness";
        public const string Contrast = "Contrast";
        public const string Crashes = "Crashes";
        public const string AutoSend = "Auto Send";
        public const string DirectedDiscovery = "Directed Discovery";
    }

    /// <summary>
    /// Labels are sent either on their own or as the prefix of a longer label. Example: a rectify
    /// time of 2.4 seconds becomes "Camera Rectify Time 2-3 seconds", and a failure becomes
    /// "Rectify Failed" followed by the quoted error.
    /// </summary>
    public class AnalyticsLabel
    {
        public const string DispatchUnrecoverableError = "DispatchUnrecoverableError";
        public const string CameraRectifyTime = "Camera Rectify Time";
        public const string CameraEnhanceTime = "Camera Enhance Time";
        public const string ManualQuadEdited = "Manual Quad Edited";
        public const string ManualQuadNotEdited = "Manual Quad Not Edited";
        /// <summary>
        /// This label is sent only in manual mode and only when a nonzero switch time was recorded;
        /// the time is reset to zero after sending.
        /// </summary>
        public const string SwitchFromAutoModeTime = "Switch from Auto to Manual Mode time";
        public const string CameraAuto = "Camera Auto";
        /// <summary>
        /// UpdateCameraAnalytics compares the current camera mode with this exact string to decide
        /// whether to send the manual-quad and switch-time labels.
        /// </summary>
        public const string CameraManual = "Camera Manual";
        public const string CameraFlashAuto = "Camera Flash Auto";
        public const string CameraFlashOn = "Camera Flash On";
        public const string CameraFlashOff = "Camera Flash Off";
        public const string CameraFlashTorch = "Camera Flash Torch";
        public const string RectifyFailed = "Rectify Failed";
        public const string EnhanceFailed = "Enhance Failed";
    }

    /// <summary>
    /// Short page codes used in analytics.
    /// </summary>
    public class AnalyticsPages
    {
        public const string ManualExposure = "ME";
    }
}
