/*
 * Declares the view model behind printer maintenance dialogs. It has bindable flags and texts for
 * the information, error, clean-level, semi-auto, scan-error and manual-alignment dialogs, and
 * flags for which maintenance features the device supports. It offers Display and Hide methods per
 * dialog and one handler per dialog button. Alignment, calibration and cleaning runs receive an
 * IMaintenanceHelper, and the ButtonType bit set is passed to DisplayErrorDialog and
 * InformationDialogButtonHandler.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.CoreVm;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.ExtensionViewModels.CommonUi;

namespace IXVEVO.ExtensionsVm.ProductMaintenanceVm
{
    public interface IProductMaintenanceViewModel
    {
        bool WaitingForData { get; set; }
        SmartAppDeviceDataContract CurrentDevice { get; }

        string InfoMessageTitle { get; set; }
        string InfoMessageBody { get; set; }
        string CancelText { get; set;}
        string RetryText { get; set; }
        bool ShowCancelButton { get; set; }
        bool ShowErrorRetryButton { get; set; }
        bool ShowErrorCloseButton { get; set; }
        string CloseText { get; set; }
        bool ShowCloseButton { get; set; }
        bool ShowProgress { get; set; }
        bool ShowPenCleaningButton { get; set; }
        bool ShowAlignmentButton { get; set; }
        bool ShowInfoDialog { get; set; }
        bool ShowErrorDialog { get; set; }
        string ErrorMessage { get; set; }
        string ErrorTitle { get; set; }
        string ErrorCloseButtonText { get; set; }
        bool ShowErrorCancelButton { get; set; }
        bool ShowMaintenanceOperationsNotSupported { get; set; }
        MaintenanceType CurrentMaintenanceType { get; set; }

        bool PenAlignmentSupported { get; set; }
        bool CalibrationSupported { get; set; }
        bool PenCleaningSupported { get; set; }
        bool LaserCleaningSupported { get; set; }

        bool ShowCleanLevelDialog { get; set; }
        string CleanLevelTitleText { get; set; }
        string CleanLevelText1 { get; set; }
        string CleanLevelText2 { get; set; }
        string CleanLevelButtonLevelText { get; set; }
        string CleanLevelButtonDoneText { get; set; }

        List<RowPatterns> ManualPatterns { get; set; }

        /// <summary>
        /// The title bar parameter is null when omitted, so callers may initialise without one.
        /// </summary>
        void Initialize(IShellTitleBar shellTitleBar = null);

        Task CheckDeviceFeaturesSupport();
        /// <summary>
        /// Both runs take an IMaintenanceHelper from the caller, so its states, error and job URI
        /// are shared between the caller and the view model.
        /// </summary>
        Task PerformAlignmentOrCalibration( IMaintenanceHelper helper );
        Task PerformCleaning( IMaintenanceHelper maintenanceHelper );
        string GetString(string id);

        void InformationDialogButtonHandler(ButtonType buttonType);
        void ErrorDialogCancelButtonHandler();
        void ErrorDialogCloseButtonHandler();
        void ErrorDialogRetryButtonHandler();
        void CleanLevelDialogLevelButtonHandler();
        void CleanLevelDialogDoneButtonHandler();
        void SemiAutoLevelDialogLevelButtonHandler();
        void SemiAutoLevelDialogNextOrExitButtonHandler();
        void SemiAutoLevelDialogBackButtonHandler();
        void ManualAlignmentChoicesDialogDoneButtonHandler();
        void ManualAlignmentChoicesDialogExitButtonHandler();
        void ScanErrorDialogBackButtonHandler();

        Task CopyManualPatterns();
        Task DisplayCleanLevelDialog(InternalPrintPageType currentCleaningLevel);
        Task DisplayInformationDialog(bool showProgress, string jobUri, bool printing);
        Task DisplayScanErrorDialog();
        Task DisplaySemiAutoDialog(PenCalibrationState currentSemiAutoLevel);
        /// <summary>
        /// Takes the same RowPatterns list type as ManualPatterns, which AllManualPatternsSelected
        /// reports on synchronously.
        /// </summary>
        Task DisplayManualAlignmentChoicesDialog(List<RowPatterns> manualPatterns);
        /// <summary>
        /// The two overloads differ only in their first argument, a plain title string or an
        /// IDeviceStatus; both take a ButtonType set and the current job URI.
        /// </summary>
        Task DisplayErrorDialog( string errorTitle, string errorMsg, ButtonType buttons, string currentJobUri );
        Task DisplayErrorDialog( IDeviceStatus status, string errorMsg, ButtonType buttons, string currentJobUri );
        bool AllManualPatternsSelected();

        // Return the error string based on the status 
        string GetErrorString( StatusType errorStatus);
        string GetErrorString( IDeviceStatus status);

        /// <summary>
        /// callDisableNav is true unless a caller passes false; HideSemiAutoLevelDialog and
        /// HideScanErrorDialog offer no such choice.
        /// </summary>
        Task HideInformationDialog(bool callDisableNav = true);
        Task HideErrorDialog(bool callDisableNav = true);
        Task HideCleanLevelDialog(bool callDisableNav = true);
        Task HideSemiAutoLevelDialog();
        Task HideScanErrorDialog();
        Task HideManualAlignmentChoicesDialog(bool callDisableNav = true);
    }
       
    /// <summary>
    /// Each member after Unknown is its own bit (Close 1, Cancel 2, Back 4, up to ScanAlignmentPage
    /// 128), so Close | Retry gives 9 and HasFlag(Retry) on it is true. Unknown is 0, meaning no
    /// buttons, and HasFlag(Unknown) is true for every value.
    /// </summary>
    [Flags]
    public enum ButtonType
    {
        Unknown,
        Close,
        Cancel,
        Back = 4,
        Retry = 8,
        Next = 16,
        Exit = 32,
        PrintAlignmentPage = 64,
        ScanAlignmentPage = 128
    }
}
