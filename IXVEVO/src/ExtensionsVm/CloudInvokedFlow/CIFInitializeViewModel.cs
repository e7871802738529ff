/*
 * Runs the opening step of a cloud-invoked SSID-change flow. FirstTimeInit stores the launch
 * arguments, logger and string resources and sets the spinner text. Initialize then shows the
 * progress ring, parses the launch parameter map into the flow id, SSID details and telemetry
 * payload on the shared CifHelper, and checks the flow's preconditions with a few retries. On
 * success it navigates to the change-printer-network or change-computer-network page, passing the
 * same arguments on; otherwise it records a failure and goes home. FirstTimeInit must run before
 * Initialize, because _cifArgs is dereferenced without a null check.
 */
using IXVEVO.CloudInvokedFlow.Abstractions;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.Definitions;
using IXVEVO.Jarvis.Logger;
using HPResourceInstance.Abstractions;
using System.Threading.Tasks;

namespace IXVEVO.ExtensionsVm.CloudInvokedFlow
{
    /// <summary>
    /// Page view model whose state all lives on _cifArgs.CifHelper, which later pages receive
    /// through NavigateTo.
    /// </summary>
    public class CIFInitializeViewModel : BindableBase
    {
        /// <summary>
        /// Holds LaunchParamMap and CifHelper; ParseArgs writes into CifHelper and ProcessArgs
        /// reads it back.
        /// </summary>
        private CIFExtCommandEventArgs _cifArgs;
        private ILogHelper _logger;
        private bool _showProgressRing;
        private IResourceInstance _resourceInstance;
        private string _spinnerText;
        /// <summary>
        /// Bound to the spinner; set to true at the start of Initialize and back to false on both
        /// exits of ProcessArgs.
        /// </summary>
        public bool ShowProgressRing
        {
            get { return _showProgressRing; }
            set { SetProperty(ref _showProgressRing, value, nameof(ShowProgressRing)); }
        }

        public string SpinnerText
        {
            get { return _spinnerText; }
            set { SetProperty(ref _spinnerText, value, nameof(SpinnerText)); }
        }
        /// <summary>
        /// Registers the page as PageId.CloudInvokedFlow, with PageId.None as the second page id.
        /// </summary>
        public CIFInitializeViewModel() : base(PageId.CloudInvokedFlow, PageId.None)
        {
        }

        /// <summary>
        /// Only stores its arguments and looks up the spinner text; no flow logic runs until
        /// Initialize is called.
        /// </summary>
        public void FirstTimeInit(CIFExtCommandEventArgs cifArgs, IResourceInstance resourceInstance, ILogHelper logger)
        {
            _logger?.LogEnter();
            _cifArgs = cifArgs;
            _logger = logger;
            _resourceInstance = resourceInstance;
            // Set Spinner text
            SpinnerText = _resourceInstance.GetString("CifSearchingNetwork/Text");

            _logger?.LogExit();
        }

        /// <summary>
        /// ParseArgs must come before ProcessArgs, since ProcessArgs branches on the flow id that
        /// ParseArgs assigns. If the map lacks flow_id or button_click, the flow id keeps whatever
        /// value CifHelper already had.
        /// </summary>
        public async Task Initialize()
        {
            _logger?.LogEnter();

            ShowProgressRing = true;
            ParseArgs();
            await ProcessArgs();

            _logger?.LogExit();
        }

        /// <summary>
        /// Only the two network-change flows go through the precondition check; any other flow id
        /// falls straight through to GoHome.
        /// </summary>
        private async Task ProcessArgs()
        {
            _logger?.LogEnter();

            // if we support the flow user is using
            if (_cifArgs.CifHelper.CurrentCloudInvokedFlowId == CloudInvokedFlowIds.computerToPrinterNetwork ||
                _cifArgs.CifHelper.CurrentCloudInvokedFlowId == CloudInvokedFlowIds.printerTocomputerNetwork)
            {
                // assign it to telemetry data
                _cifArgs.CifHelper.SsidTelemetryData.userChoice = _cifArgs.CifHelper.CurrentCloudInvokedFlowId;

                var success = await GetCIFPreCondition(_cifArgs.CifHelper.CurrentCloudInvokedFlowId);

                // The pre-decrement gives 4, 3, 2, 1 and stops at 0, so there are at most four
                // retries (five checks in all), each retry preceded by a 100 ms delay.
                var retryAttempts = 5;
                //Retry for (wifi changes or network refresh is required).
                while (!success && --retryAttempts > 0)
                {
                    await Task.Delay(100);
                    success = await GetCIFPreCondition(_cifArgs.CifHelper.CurrentCloudInvokedFlowId);
                    _logger?.LogInfo(() => $"retrying {retryAttempts} suceess:{success}");
                }

                // Preconditions for the flow are met
                if (success)
                {
                    _cifArgs.CifHelper.SsidTelemetryData.newSsidFound = true;

                    // save the current wifi info
                    await SaveInitialWifiInfo();

                    // The flow id picks the target page: printerTocomputerNetwork leads to
                    // CifChangePrinterNetwork, computerToPrinterNetwork to
                    // CifChangeComputerNetwork.
                    if (_cifArgs.CifHelper.CurrentCloudInvokedFlowId == CloudInvokedFlowIds.printerTocomputerNetwork)
                    {
                        _cifArgs.CifHelper.ShellTitleBar.NavigateTo(PageId.CifChangePrinterNetwork, _cifArgs);
                    }
                    else if (_cifArgs.CifHelper.CurrentCloudInvokedFlowId == CloudInvokedFlowIds.computerToPrinterNetwork)
                    {
                        _cifArgs.CifHelper.ShellTitleBar.NavigateTo(PageId.CifChangeComputerNetwork, _cifArgs);
                    }

                    // The early return skips the failure path below, so the ring has to be hidden
                    // here as well.
                    ShowProgressRing = false;

                    _logger?.LogExit();
                    return;
                }
                else
                {// if we are here that means success is false
                    // A failed precondition falls through to the same home path as an unsupported
                    // flow, after clearing failureContext.
                    _cifArgs.CifHelper.SsidTelemetryData.failureContext = "";
                }
            }

            // otherwise navigate to home page
            _cifArgs.CifHelper.SsidTelemetryData.fixResult = "Failed";
            // Reached for an unsupported flow id or after all precondition checks fail; fixResult
            // is marked "Failed" first.
            _cifArgs.CifHelper.GoHome();

            ShowProgressRing = false;
            _logger?.LogExit();
        }

        /// <summary>
        /// Delegates to CifHelper with false; it is called only after the preconditions succeed and
        /// before navigation.
        /// </summary>
        private async Task SaveInitialWifiInfo()
        {
            _logger?.LogEnter();
            await _cifArgs.CifHelper.SaveInitialWifiInfo(false);
            _logger?.LogExit();
        }

        /// <summary>
        /// Reads the flow id from CifHelper rather than from its parameter. It returns true only
        /// when the two SSIDs differ, a printer UUID is present, and the flow-specific rule at the
        /// end holds.
        /// </summary>
        private async Task<bool> GetCIFPreCondition(CloudInvokedFlowIds currentCloudInvokedFlowId)
        {
            _logger?.LogEnter();
            if (_cifArgs.CifHelper.CurrentCloudInvokedFlowId == CloudInvokedFlowIds.computerToPrinterNetwork ||
                _cifArgs.CifHelper.CurrentCloudInvokedFlowId == CloudInvokedFlowIds.printerTocomputerNetwork)
            {
                // make sure printer ssid and computer ssid differ
                if (_cifArgs.CifHelper.CifSsidDetials.PrinterSsid == _cifArgs.CifHelper.CifSsidDetials.ComputerSsid)
                {
                    // Missing printer_ssid and computer_ssid parameters both become "" in
                    // ParseArgs, so they compare equal and fail here.
                    _logger?.LogExit("return false; .PrinterSsid is equal to ComputerSsid");
                    return false;
                }

                // ensure PrinterUuid is present
                if (string.IsNullOrEmpty(_cifArgs.CifHelper.CifSsidDetials.PrinterUuid))
                {
                    _logger?.LogExit("return false; .PrinterUuid id empty");
                    return false;
                }

                bool printerSsidfound = false;
                // Each scanned network is checked against both SSIDs, with no early exit on a
                // match.
                var wifiNetworks = await _cifArgs.CifHelper.GetWifiNetworks(null);

                // check if our ssids are in wifi list
                foreach (var s in wifiNetworks)
                {
                    // The comparison ignores case, so a scanned "HomeNet" matches a printer SSID
                    // of "homenet".
                    if (string.Compare(s.SSID, _cifArgs.CifHelper.CifSsidDetials.PrinterSsid, true) == 0)
                    {
                        _logger?.LogInfo(()=> $"Printer Ssid:" +
                          $"{_cifArgs.CifHelper.CifSsidDetials.PrinterSsid}" + " found in wifi list");
                        printerSsidfound = true;
                    }

                    // A computer SSID match is only logged and never affects the returned value.
                    if (string.Compare(s.SSID, _cifArgs.CifHelper.CifSsidDetials.ComputerSsid, true) == 0)
                    {
                        _logger?.LogInfo(() => $"Computer Ssid:" +
                            $"{_cifArgs.CifHelper.CifSsidDetials.ComputerSsid}" + " found in wifi list");
                    }
                }

                // Check if current wifi is on the cif list
                IWifiNetworkInfo  currentWifiInfo = await _cifArgs.CifHelper.GetCurrentWifiInfo();

                // A null result from GetCurrentWifiInfo yields a null SSID, which the check below
                // skips.
                var currentSsid = currentWifiInfo?.SSID;
                _logger?.LogInfo(() => $"current wifi:{currentSsid}");

                if (!string.IsNullOrEmpty(currentSsid))
                {
                    // The printer SSID also counts as found when it is the network the computer is
                    // currently connected to.
                    if (string.Compare(currentSsid, _cifArgs.CifHelper.CifSsidDetials.PrinterSsid, true) == 0)
                    {
                        _logger?.LogInfo(() => $"Printer Ssid:" +
                             $"{_cifArgs.CifHelper.CifSsidDetials.PrinterSsid}" +
                             " found as current wifi" +
                             $"{currentSsid}");
                        printerSsidfound = true;
                    }

                    if (string.Compare(currentSsid, _cifArgs.CifHelper.CifSsidDetials.ComputerSsid, true) == 0)
                    {
                        _logger?.LogInfo(() => $"Computer Ssid:" +
                             $"{_cifArgs.CifHelper.CifSsidDetials.ComputerSsid}" +
                             " found as current wifi" +
                             $"{currentSsid}");
                    }
                }

                // Set on every check that finds the printer SSID, even in the computer-to-printer
                // flow.
                if (printerSsidfound)
                {
                    _cifArgs.CifHelper.SsidTelemetryData.newSsidFound = true;
                }

                // Validate so that user selected printer ssid change and found printer ssid on the list
                if (_cifArgs.CifHelper.CurrentCloudInvokedFlowId == CloudInvokedFlowIds.printerTocomputerNetwork)
                {
                    // The printer-to-computer flow succeeds only if the printer SSID was seen in
                    // the scan or as the current network.
                    if (printerSsidfound)
                    {
                        _logger?.LogExit("returns true; user selected printer ssid change and found printer ssid on the list");
                        return true;
                    }
                }

                // Validate so that user selected computer ssid change
                if (_cifArgs.CifHelper.CurrentCloudInvokedFlowId == CloudInvokedFlowIds.computerToPrinterNetwork)
                {
                    // The computer-to-printer flow succeeds once the SSID and UUID checks pass,
                    // whatever the scan found.
                    _logger?.LogExit("returns true; user selected computer ssid change");
                    return true;
                }
            }

            // Reached for other flow ids, or for the printer flow when the printer SSID was not
            // seen.
            _logger?.LogExit();
            return false;
        }

        /// <summary>
        /// Does nothing unless both flow_id and button_click are present in LaunchParamMap.
        /// </summary>
        private void ParseArgs()
        {
            _logger?.LogEnter();

            if (_cifArgs .LaunchParamMap.ContainsKey("flow_id") && _cifArgs.LaunchParamMap.ContainsKey("button_click"))
            {
                // Don't invoke CIF if the user selects about or no thanks button.
                if (_cifArgs.LaunchParamMap["flow_id"] == "ssidchange")
                {
                    // Depending on what flow the user clicked on it can be assigned cifHelper CloudInvokedFlowId
                    if (_cifArgs.LaunchParamMap["button_click"] == "Computer")
                    {
                        // Both the button value and the flow_id value are compared
                        // case-sensitively with ==.
                        _cifArgs.CifHelper.CurrentCloudInvokedFlowId = CloudInvokedFlowIds.computerToPrinterNetwork;
                    }
                    else if (_cifArgs.LaunchParamMap["button_click"] == "Printer")
                    {
                        _cifArgs.CifHelper.CurrentCloudInvokedFlowId = CloudInvokedFlowIds.printerTocomputerNetwork;
                    }
                    else
                    {
                        // Any other button value sets the flow to none, so ProcessArgs sends the
                        // user home.
                        _cifArgs.CifHelper.CurrentCloudInvokedFlowId = CloudInvokedFlowIds.none;
                    }

                    // Replaces any earlier SSID details; keys that are absent become empty strings
                    // through GetLaunchParamMapValue.
                    _cifArgs.CifHelper.CifSsidDetials = new CifSsidChangeArgs
                    {
                        PrinterName = GetLaunchParamMapValue("printer_name"),
                        PrinterSsid = GetLaunchParamMapValue("printer_ssid"),
                        ComputerSsid = GetLaunchParamMapValue("computer_ssid"),
                        PrinterUuid = GetLaunchParamMapValue("printer_uuid")
                    };

                    // Builds a comma-separated list of quoted key/value pairs with no enclosing
                    // braces, taking the values straight from the details just parsed.
                    _cifArgs.CifHelper.SsidTelemetryData.payload =
                        $"\"detectedProblemId\":\"ssidChange\"," +
                        $"\"action\":\"ssidChange\"," +
                        $"\"printerModelname\":\"{_cifArgs.CifHelper.CifSsidDetials.PrinterName}\"," +
                        $"\"printerSsid\":\"{_cifArgs.CifHelper.CifSsidDetials.PrinterSsid}\"," +
                        $"\"computerSsid\":\"{_cifArgs.CifHelper.CifSsidDetials.ComputerSsid}\"," +
                        $"\"printerUuid\":\"{_cifArgs.CifHelper.CifSsidDetials.PrinterUuid}\"";

                    _logger?.LogInfo(() => $"PrinterName:{_cifArgs.CifHelper.CifSsidDetials.PrinterName}," +
                        $"PrinterSsid:{_cifArgs.CifHelper.CifSsidDetials.PrinterSsid}" +
                        $",ComputerSsid:{_cifArgs.CifHelper.CifSsidDetials.ComputerSsid}" +
                        $",PrinterUuid:{_cifArgs.CifHelper.CifSsidDetials.PrinterUuid}");
                }
                else
                {// If not supported flow to ssidchange
                    // A flow_id other than "ssidchange" also resets the flow to none.
                    _cifArgs.CifHelper.CurrentCloudInvokedFlowId = CloudInvokedFlowIds.none;
                }
            }

            _logger?.LogExit();
        }

        /// <summary>
        /// Returns "" when the key is absent or _cifArgs is null.
        /// </summary>
        private string GetLaunchParamMapValue(string key)
        {
            if (_cifArgs?.LaunchParamMap.ContainsKey(key) ?? false)
            {
                return _cifArgs.LaunchParamMap[key];
            }
            return "";
        }
    }
}
