using System;
using System.Collections.Generic;

namespace IXVEVO.Jarvis.DeviceSvcs.Definitions
{
    /// <summary>
    /// The state of the printer's pen calibration (LEDM Calibration State); a state the printer
    /// names matches its value case and underscores aside.
    /// </summary>
    public enum PenCalibrationState
    {
        Zero,
        Idle,
        Level1,
        ReadyForLevel2,
        InProgress_Level2,
        Level3_Scan,
        Level3_ScanError,
        InProgressAuto,
        InProgressManual,
        InCalQ,
        WaitingForPattern,
        WaitingForSelection,
        Needs_Calibration_Paper_Loaded,
        OutOfCalibration,
        Calibrated,
        Finalized,
        Done,
        Error,
    }

    /// <summary>
    /// How the printer aligns its pens: it scans the page itself, asks the user, or only aligns.
    /// </summary>
    public enum PenAlignmentMode
    {
        Unknown,
        Scan,
        Ask_User,
        Align,
    }

    public enum CalibrationType
    {
        Level1,
        Level2,
        Level3,
    }

    /// <summary>
    /// One pattern of a manual alignment page, by the id the printer prints under it.
    /// </summary>
    public class PatternIdentifier
    {
        public string Id { get; set; }
    }

    /// <summary>
    /// A row of a manual alignment page: the patterns to choose from and the one the user chose.
    /// </summary>
    public class RowPatterns
    {
        public string RowLabel { get; set; }
        public PatternIdentifier PatternId { get; set; } = new PatternIdentifier();
        public List<PatternIdentifier> ChoicesList { get; set; } = new List<PatternIdentifier>();
        public PatternIdentifier UserSelection { get; set; } = new PatternIdentifier();
    }

    public enum NetworkDiagnosticsStatus
    {
        Unknown,
        NotTested,
        Initialize,
        Pending,
        Success,
        Pass,
        ResultNoErrors,
        RunAdditionalTests,
        Timeout,
        DeviceNoInternetConnection,
        GeneralNoInternetConnection,
        InternetEntireDurationFailed,
        LocalProblemTechSupport,
        ResponseMultipleDnsFailure,
    }

    /// <summary>
    /// How long a network diagnosis may run.
    /// </summary>
    public class NetworkDiagnosticsSettings
    {
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(100);
    }
}
