using System;
using System.Collections.Generic;
using AppKit;
using Foundation;
using ImageCaptureCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using IXVEVO.Jarvis.Logger;
using static IXVEVO.ExtensionsVm.ScanCapture.MacDeviceBrowser;

namespace IXVEVO.ExtensionsVm.ScanCapture
{
    /// <summary>
    ///     The Device Browser Class provides needs to be implemented to list out and send and receive the feed from the
    ///     scanner over the network
    /// </summary>
    public class MacDeviceBrowser : NSObject, IICDeviceBrowserDelegate
    {
        #region Public Methods
        /// <summary>
        /// This method is used to track the number of scanners added and removed
        /// </summary>
        public event EventHandler<DevBrowserEventArgs> ScannerAddedEvent = delegate { };
        /// <summary>
        /// Both events start with an empty delegate, so raising them needs no null check even with
        /// no subscribers.
        /// </summary>
        public event EventHandler<DevBrowserEventArgs> ScannerRemovedEvent = delegate { };

        /// <summary>
        /// Event Args class to get the number of scanners added and removed
        /// </summary>
        public class DevBrowserEventArgs : EventArgs
        {
            public DevBrowserEventArgs(ICScannerDevice scanner)
            {
                Scanner = scanner;
            }
            public ICScannerDevice Scanner { get; private set;}
        }
        #endregion Public Methods

        #region private Methods
        /// <summary>
        ///     Constructor intializes Device browser
        /// </summary>
        private bool _usbOnly;

        /// <summary>
        /// usbOnly defaults to true, which limits browsing to local scanners; pass false to also
        /// find shared, Bluetooth and Bonjour scanners.
        /// </summary>
        public MacDeviceBrowser(IXVEVO.Jarvis.Logger.ILogHelper logger, bool usbOnly = true)
        {
            
            _logger = logger;
            _usbOnly = usbOnly;
           
        }

        /// <summary>
        ///     connnects the ICAN image capture framework call backs to device browser call back
        /// </summary>
        private ICDeviceBrowser _deviceBrowser;
        private readonly ILogHelper _logger;

        public void Start()
        {
            _deviceBrowser = new ICDeviceBrowser();
            _deviceBrowser.Delegate = this;
            // The scanner and local bits are OR-ed into the existing mask so the browser's default
            // bits are kept.
            _deviceBrowser.BrowsedDeviceTypeMask = _deviceBrowser.BrowsedDeviceTypeMask |
                                                   ICBrowsedDeviceType.Scanner | ICBrowsedDeviceType.Local;
            // The network bits must be set before Start, because the mask is read when browsing
            // begins.
            if (!_usbOnly)
            _deviceBrowser.BrowsedDeviceTypeMask = _deviceBrowser.BrowsedDeviceTypeMask |
                                                  ICBrowsedDeviceType.Shared |
                                                   ICBrowsedDeviceType.Bluetooth |
                                                  ICBrowsedDeviceType.Bonjour;

            // The delegate is set before Start so that devices already attached are reported to
            // DidAddDevice.
            _deviceBrowser.Start();
        }

        public void Stop()
        {
           
            if (_deviceBrowser != null)
            {
                // Stop is only sent while browsing; calling Stop before Start does nothing because
                // the browser is still null.
                if (_deviceBrowser.Browsing)
                {
                    _deviceBrowser?.Stop();
                }
            }
        }

        /// <summary>
        ///     List of scanners connected
        /// </summary>
        private List<ICScannerDevice> _scannerList = new List<ICScannerDevice>();

        /// <summary>
        ///     Connects the icam framework call back DidAddDevice to DidAddDevice call back method of Devicebrowser class
        /// </summary>
        /// <param name="browser">Represents Devicebrower that is used to find out devices</param>
        /// <param name="device">Represents a device</param>
        /// <param name="moreComing">A boolean value which denotes whether to expect more device calls back after this call</param>
        public void DidAddDevice(ICDeviceBrowser browser, ICDevice device, bool moreComing)
        {
            try
            {
                _logger?.LogInfo(LogLevel.Debug, "MacDeviceBrowser : Enter DidAddDevice()", true);
                _logger?.LogInfo(LogLevel.Debug, "MacDeviceBrowser : DidAddDevice(), DeviceName" + device?.Name, true);
                // Only scanners are tracked and announced; other device types are logged and
                // ignored.
                if (device is ICScannerDevice scanner)
                {
                    _logger?.LogInfo(LogLevel.Debug, "MacDeviceBrowser : DidAddDevice(), Scanner" + scanner, true);
                    // The list does not check for duplicates, so a scanner reported twice is
                    // stored twice.
                    _scannerList?.Add(scanner);
                    _logger?.LogInfo(LogLevel.Debug, "MacDeviceBrowser : DidAddDevice(), Scannerlist" + _scannerList, true);
                    RaiseScannerAddedEvent(scanner);
                    _logger?.LogInfo(LogLevel.Debug, "MacDeviceBrowser : DidAddDevice(),RaiseScannerAddedEvent called", true);
                }
            }
            catch (Exception e)
            {
                _logger?.LogInfo(LogLevel.Debug, "MacDeviceBrowser : Enter  Catch Exception in DidAddDevice()", true);
                _logger?.LogInfo(LogLevel.Debug, "MacDeviceBrowser : Exception in DidAddDevice()"+e, true);
            }
        }

       /// <summary>
       /// Connects the icam framework call back DidRemoveDevice to DidRemoveDevice call back method of Devicebrowser class
       /// </summary>
       /// <param name="device"></param>
        public void DidRemoveDevice(ICDevice device)
        {
            try
            {
                // The session is asked to close before the scanner is announced as removed, so
                // handlers do not receive a scanner with a session still open here; the close is a
                // request, so the logged HasOpenSession can still be true.
                if (device.HasOpenSession)
                {
                    device.RequestCloseSession();
                }
                    _logger?.LogInfo(LogLevel.Debug,"MacDeviceBrowser : Enter DidRemoveDevice",true);
                    _logger?.LogInfo(LogLevel.Debug, "Device has Open Session" + device.HasOpenSession, true);
                    if (device is ICScannerDevice scanner)
                    {
                        _logger?.LogInfo(LogLevel.Debug, "MacDeviceBrowser : DidRemoveDevice Scanner Name" + scanner.Name, true);
                       // Remove drops only the first matching entry, and nothing happens if the
                       // scanner was never added.
                       _scannerList?.Remove(scanner);
                        _logger?.LogInfo(LogLevel.Debug, "DidRemoveDevice1 : Removed scanner from _scannerList ", true);

                    // The removed event is raised even when the scanner was absent from the list.
                    RaiseScannerRemovedEvent(scanner);

                }
               
            }
            catch (Exception e)
            {
                // Exceptions are logged and swallowed so a failing removal does not escape back
                // into the ImageCaptureCore callback.
                _logger?.LogError("MacDeviceBrowser : Exception in DidRemoveDevice" + e,true);
            }


        }


        /// <summary>
        /// Connects the icam framework call back DidRemoveDevice to DidRemoveDevice call back method of Devicebrowser class
        /// </summary>
        /// <param name="browser"></param>
        /// <param name="device"></param>
        /// <param name="moreGoing"></param>
        public void DidRemoveDevice(ICDeviceBrowser browser, ICDevice device, bool moreGoing)
        {


            // This overload repeats the single-argument removal; a scanner removed through both is
            // announced twice.
            try
            {
                if (device.HasOpenSession)
                {
                    device.RequestCloseSession();
                }
                _logger?.LogInfo(LogLevel.Debug, "Enter DidRemoveDevice2", true);
                _logger?.LogInfo(LogLevel.Debug, "Device2 has Open Session" + device.HasOpenSession, true);
                if (device is ICScannerDevice scanner)
                {
                    _scannerList?.Remove(scanner);
                    _logger?.LogInfo(LogLevel.Debug, "DidRemoveDevice2 : Removed scanner from _scannerList ", true);

                    RaiseScannerRemovedEvent(scanner);

                }
               
            }
            catch (Exception e)
            {
                _logger?.LogError("MacDeviceBrowser : Exception in DidRemoveDevice2" + e, true);
                  }
        }
        /// <summary>
        /// This method is used to call scanner Added event from device browser
        /// </summary>
        /// <param name="scanner"></param>
        /// <returns></returns>
        public bool RaiseScannerAddedEvent(ICScannerDevice scanner)
        {

            try
            {
                _logger?.LogInfo(LogLevel.Debug, "MacDeviceBrowser : Enter RaiseScannerAddedEvent",true);
                // Handlers run synchronously on the callback thread; an exception from any handler
                // stops the rest and makes this return false.
                ScannerAddedEvent(this, new DevBrowserEventArgs(scanner));
                _logger?.LogInfo(LogLevel.Debug, "MacDeviceBrowser : Exit RaiseScannerAddedEvent",true);
                return true;
            }
            catch (Exception e)
            {
                _logger?.LogError("MacDeviceBrowser : Enter  Catch Exception in RaiseScannerAddedEvent()",true);
                _logger?.LogInfo(LogLevel.Debug, "MacDeviceBrowser : Exception in DidAddDevice()" + e, true);
            }
            return false;

        }

        /// <summary>
        /// This method is used to call scanner remove event from device browser
        /// </summary>
        /// <param name="scanner"></param>
        /// <returns></returns>
        public bool RaiseScannerRemovedEvent(ICScannerDevice scanner)
        {


            try
            {
                // As with the added event, a throwing handler is logged and reported as false
                // instead of being rethrown.
                ScannerRemovedEvent(this, new DevBrowserEventArgs(scanner));
                return true;
            }
            catch (Exception e)
            {
                _logger?.LogInfo(LogLevel.Debug, "MacDeviceBrowser : Exception RaiseScannerRemovedEvent" + e, true);
            }
            return false;

        }
        #endregion
    }
}
