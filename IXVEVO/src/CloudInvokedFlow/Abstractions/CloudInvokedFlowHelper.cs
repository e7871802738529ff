/*
 * Declares the state and services shared by the cloud-invoked setup flows. Which flow runs, the
 * services it uses and the Wi-Fi facts for computer and printer are all settable properties, so
 * whoever holds the helper can read and replace them. These facts include network info, saved
 * passwords, incorrect-password flags and SSID change details. Its methods move back or home, and
 * asynchronously list or read Wi-Fi networks, save the starting Wi-Fi info and look for a printer
 * by UUID.
 */
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.Definitions;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.SysUtils;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace IXVEVO.CloudInvokedFlow.Abstractions
{
  public enum CloudInvokedFlowIds
  {
    /// <summary>
    /// First member, so a field of this type that is never set reads as none.
    /// </summary>
    none,
    computerToPrinterNetwork,
    printerTocomputerNetwork,
    ipAddressChange,
  }

  public interface ICloudInvokedFlowHelper
  {
    CloudInvokedFlowIds CurrentCloudInvokedFlowId { get; set; }

    IWifiAdapter WifiAdapter { get; set; }

    IAppStorage AppStorage { get; set; }

    IXVEVO.SetupUtils.SetupUtils SetupUtils { get; set; }

    IShellTitleBar ShellTitleBar { get; set; }

    INavigationService NavigationService { get; set; }

    IHPFileSystem HpFileSystem { get; set; }

    IConnectionHelper ConnectionHelper { get; set; }

    DeviceDataContract CurrentDevice { get; set; }

    ILogHelper Logger { get; set; }

    CifSsidChangeArgs CifSsidDetials { get; set; }

    Dictionary<string, string> WifiPasswordList { get; set; }

    IWifiNetworkInfo ComputerConnectWifiInfo { get; set; }

    IWifiNetworkInfo PrinterConnectWifiInfo { get; set; }

    bool ExitCifSetup { get; set; }

    bool ComputerConnectWifiIncorrectPassword { get; set; }

    bool PrinterConnectWifiIncorrectPassword { get; set; }

    SsidAnalaticsData SsidTelemetryData { get; set; }

    string DecodedLaunchParam { get; set; }

    void GoBack(CIFExtCommandEventArgs extensionEventArgs);

    void GoHome();

    Task<List<IWifiNetworkInfo>> GetWifiNetworks(Action<string> typeFound);

    Task<IWifiNetworkInfo> GetCurrentWifiInfo();

    Task SaveInitialWifiInfo(bool forceSave = false);

    Task<bool> FindPrinter(string printerUuid);
  }
}
