using System;
using System.Collections.Generic;

namespace IXVEVO.Diagnostics.Abstractions
{
    /// <summary>
    /// String values passed to, or compared against, the OS state parameters of the driver APIs.
    /// </summary>
    public class Defines
    {
        #region "constant strings for Method or osystemState"
        // This is the OS state passwd as parameter for Download and InstallPrinter API's
        public const string PeptoState_OobeDriverInstall = "OobeDriverInstall";
        // This is the OS state returned as Health objSystemProperties.osSystemState by the GetHealthSummary API
        public const string PeptoState_PostOobeDriverInstall = "Post";
        #endregion
    }

    /// <summary>
    /// /Response contact used for DiagnoseAndFix API
    /// </summary>
    public class DiagnoseResponse
    {
        /// <summary>
        /// Identifies which test this diagnose or fix result belongs to.
        /// </summary>
        public TestIdentifer testId;
        public HPPsdrResult diagnoseStatus; // flags any errors encountered in the diagnoseResponse member
        public HPPsdrResult fixStatus;      // flags any errors encountered in the fixResponse member
        public string diagnoseResponse;     // the most recent diagnosis report during DiagnoseAndFix execution
        public string fixResponse;          // the most recent action taken as part of a DiagnoseAndFix operation

        /// <summary>
        /// Problem Information list for DiagnoseAndFix API
        /// </summary>
        public List<DetectedProblemInfo> DetectedProblemList { get; set; }

        /// <summary>
        /// Fix Information for the DiagnoseAndFix API
        /// </summary>
        public List<FixActionInfo> AttemptedFixActionList { get; set; }

        /// <summary>
        /// Gets or sets the time elapsed.
        /// </summary>
        /// <value>
        /// The time elapsed.
        /// </value>
        public string TimeElapsed { get; set; }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Formats the test id, the diagnose status and report, then the fix status and action,
            // on one line.
            return
                $"ID#:{testId} DiagnoseInfo: {diagnoseStatus}:{diagnoseResponse} FixInfo: {fixStatus}:{fixResponse} ";
        }
    }

    /// <summary>
    /// Response object returned to the App from the DownloadSmartDriver API
    /// </summary>
    public class DownloadSmartDriverResponse
    {
        /// <summary>
        /// String that indicates driver status in real time 
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Each PSDr API that returns a contact containing a PSDrResult (success, error or abort)
        /// returns this value.  It is set to true if the API executes successfully.
        /// If PSDr could not execute the decribed function, this value is set to false.
        /// The method of reporting those details depends upon teh specific method, so this is the behavior:
        /// 1. If the API Async is true, this value will be true when the operation is queued.  The method
        ///    will return when the operation begins executing.
        /// 2. If the API Async is false, this value will be true when the operation completes.
        /// </summary>
        public bool Result { get; set; }

        /// <summary>
        /// Data class containing extended information about the driver files that were downloaded
        /// by DownloadSmartDriver that are only of interest to certain apps.
        /// </summary>
        public RoamSmartDriverPackageInfo PackageInfo { get; set; }

        /// <summary>
        /// Gets or sets the time elapsed.
        /// </summary>
        /// <value>
        /// The time elapsed.
        /// </value>
        public string TimeElapsed { get; set; }
    }

    /// <summary>
    /// Smart driver download package info
    /// </summary>
    public class RoamSmartDriverPackageInfo
    {
        /// <summary>
        /// Each property holds the value named by the server field noted beside it. The names are
        /// mapped from the server fields, so keep them in step.
        /// </summary>
        public string DriverPackageDownloadLink { get; set; }       // link to DXP cab file used for driver installation
        public string DriverPackageDownloadPath { get; set; }       // full path to download the driver cab file
        public string DriverInfFileName { get; set; }               // the name of the directory that contains the unzipped files
        public string DXPPackageDownloadLink { get; set; }          // link to DXP cab file used for driver installation
        public string DriverVersion { get; set; }                   // Driver Version param returned from Server as "driverVersionNumber"
        public string DriverName { get; set; }                      // Driver Name param returned from Server as "displayName"
        public string RQueueName { get; set; }                      // printer queue Name param returned from Server as "printerName"
        public string RQueuePortName { get; set; }                  // printer Port Name param returned from Server as "printerPortName"
    }

    /// <summary>
    /// Response object returned to the App from the WifiPassphrase API
    /// </summary>
    public class WifiPassphraseResponse
    {
        public string passphrase;
        public HPPsdrResult result;
        public string statusMessage;

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Never includes the passphrase itself. Shows the status message only when the result
            // is not Success.
            return $"passphrase Result:{result} {(result != HPPsdrResult.Success ? statusMessage : "got passphrase")} ";
        }
    }
    /// <summary>
    /// Pairs a problem identifier with its readable description, as listed in a DiagnoseAndFix
    /// response.
    /// </summary>
    public class DetectedProblemInfo
    {
        /// <summary>
        /// Gets or sets the problem identifier.
        /// </summary>
        /// <value>
        /// The problem identifier.
        /// </value>
        public DetectedProblemId ProblemId { get; set; }
        /// <summary>
        /// Gets or sets the problem string.
        /// </summary>
        /// <value>
        /// The problem string.
        /// </value>
        public string ProblemStr { get; set; }
    }
    /// <summary>
    /// One attempted fix action: its identifier, its outcome, the IP address it concerned and its
    /// readable text.
    /// </summary>
    public class FixActionInfo
    {
        /// <summary>
        /// Gets or sets the action identifier.
        /// </summary>
        /// <value>
        /// The action identifier.
        /// </value>
        public FixActionId ActionId { get; set; }
        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>
        /// The status.
        /// </value>
        public HPPsdrResult Status { get; set; }
        /// <summary>
        /// Gets or sets the ip address.
        /// </summary>
        /// <value>
        /// The ip address.
        /// </value>
        public string IPAddress { get; set; }

        /// <summary>
        /// Gets or sets the action string.
        /// </summary>
        /// <value>
        /// The action string.
        /// </value>
        public string ActionStr { get; set; }
    }

    /// <summary>
    /// Done shows whether the API has finished, whether it succeeded or failed. Result holds the
    /// outcome.
    /// </summary>
    public class InstallPrinterResponse
    {
        /// <summary>
        /// Contains the return or error code from a PSDr API that returns an InstallPrintResponse class. 
        /// </summary>
        public HPPsdrResult Result { get; set; }
        /// <summary>
        /// Contains the status message from a PSDr API that returns an InstallPrintResponse class. 
        /// </summary>
        public string Message { get; set; }
        /// <summary>
        /// Contains the name of the native queue that PSDr created during the InstallPrinter API. 
        /// </summary>
        public string PrintQueueName { get; set; }

        /// <summary>
        /// Gets or sets the nw category.
        /// </summary>
        /// <value>
        /// The nw category.
        /// </value>
        public WifiNetworkCategory NetworkCatagory { get; set; }

        /// <summary>
        /// Gets or sets the time elapsed.
        /// </summary>
        /// <value>
        /// The time elapsed.
        /// </value>
        public string TimeElapsed { get; set; }

        /// <summary>
        /// Whether the API is done: success , failure
        /// </summary>
        public bool Done { get; set; }
    }

    /// <summary>
    /// Get Nw category response.
    /// </summary>
    public class GetNwCategoryResponse : NwCategoryResponse
    {
        /// <summary>
        /// Category starts as Unknown, so a response that never sets it reports no known network
        /// category.
        /// </summary>
        public GetNwCategoryResponse()
        {
            Category = WifiNetworkCategory.Unknown;
        }

        public WifiNetworkCategory Category { get; set; }
    }

    /// <summary>
    /// Base class holding the result code and message shared by network category responses.
    /// </summary>
    public class NwCategoryResponse
    {
        /// <summary>
        /// Contains the return or error code from a PSDr API that returns an NwCategoryResponse class. 
        /// </summary>
        public HPPsdrResult Result { get; set; }
        /// <summary>
        /// GetCategory status message.
        /// </summary>
        public string Message { get; set; }

    }

    /// <summary>
    /// Result is Success when the API succeeded. Message holds the failure reason.
    /// </summary>
    public class HPPsdrResponse
    {
        /// <summary>
        /// Contains the return  or error code from a PSDr API that returns an  HPPsdrResponse class. 
        /// "HPPsdr_Success" when returned in this field, indicates the PSDr API succeeded. 
        /// </summary>
        public HPPsdrResult Result { get; set; }

        /// <summary>
        /// Response status message - failure reason
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Error time elapsed, no-null when API completion failure
        /// </summary>
        public int TimeElapsed { get; set; }

    }

    /// <summary>
    /// Represents response of IXVEVO PSDr download package API with status of download.
    /// </summary>
    /// <seealso cref="IXVEVO.Diagnostics.Abstractions.HPPsdrResponse" />
    public class HPPsdrProgressResponse : HPPsdrResponse
    {
        /// <summary>
        /// Gets or sets the download  perecantage.
        /// </summary>
        /// <value>
        /// The download perecantage.
        /// </value>
        public float downloadPercentage { get; set; }

        public void UpdateDownloadPercentage(float downPercentage)
        {
        }
    }

    /// <summary>
    /// PSDrSystemPrintQueue contains details of an IXVEVO Print Driver Queue (Native or RQueue) that are relevant to PSDr,
    /// that is, this class will not include all possible details of an IXVEVO print driver installation.  
    /// This data is retrieved by PSDr from the printing system in order to suport GetSystemPrintQueues and GetPrinterInfo.
    /// </summary>
    public class PSDrSystemPrintQueue
    {
        /// <summary>
        /// Native or RQueue queue name as installed on the system. No leading \\ or \\hostname.  
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Product model name as reported by DXP.  (e.g. "IXVEVO DeskJet 3540 series").  Not OEM name or PJL ID.
        /// </summary>
        public string DxpModelName { get; set; }

        /// <summary>
        /// Driver name as reported by the system, may include inf path and other details depending on the OS.
        /// </summary>
        public string DriverName { get; set; }

        /// <summary>
        /// Port name as shown in Windows Devices and Printers.  
        /// </summary>
        public string PortName { get; set; }

        /// <summary>
        /// Original Port name as passed by Windows Plug N Play when the queue is installed. 
        /// In Win10v1607, PnP will override the PortName field with its local \\hostname\queuename.  To get the
        /// original port name PnP sent during installation, GetPrinterInfo checks the PnPData field of the queue dictionary
        /// and retrieves the PortName value from there.  This is also useful on Windows 10 in some scenarios.
        /// </summary>
        public string PortNamePnPData { get; set; }

        /// <summary>
        /// Container id in PnpData field of queue
        /// </summary>
        public string ContainerIDPnPData { get; set; }

        /// <summary>
        /// Whether this queue is the system default printer.
        /// </summary>
        public bool IsDefault { get; set; }

        /// <summary>
        /// Native queue only, if product has been shared with other PCs.  Set from the printer properties Security tab
        /// in Windows devices and printers.
        /// </summary>
        public bool IsShared { get; set; }

        /// <summary>
        /// RQueue flag - If  true, print queue is an RQueue imported from the cloud.  PrinterString will contain client id
        /// for the session in which the queue was imported.
        /// </summary>
        public bool IsRoamQueue { get; set; }

        /// <summary>
        /// Native queue only, driver manufacturer name, e.g. "HPIC"
        /// </summary>
        public string Manufacturer { get; set; }

        /// <summary>
        /// Native queue only, hardware IDs from PnP.
        /// </summary>
        public string HardwareIDs { get; set; }

        /// <summary>
        /// Native queue only, compatible IDs from PnP.
        /// </summary>
        public string CompatibleIDs { get; set; }

        /// <summary>
        /// Native queue only, constructed diagnostic information Windows queue diagnostics.
        /// </summary>
        public string DiagInfo { get; set; }
    }

    /// <summary>
    /// LaunchFrom constants.
    /// </summary>
    public static class LaunchFrom
    {
        /// <summary>
        /// Current LaunchFrom constant.
        /// </summary>
        public static string MainPage = "MainPage";
        /// <summary>
        /// Current LaunchFrom constant.
        /// </summary>
        public static string Oobe = "Oobe";
        /// <summary>
        /// Current LaunchFrom constant.
        /// </summary>
        public static string PrintTile = "PrintTile";
        /// <summary>
        /// Current LaunchFrom constant.
        /// </summary>
        public static string CloudQueue = "CloudQueue";
    }
}
