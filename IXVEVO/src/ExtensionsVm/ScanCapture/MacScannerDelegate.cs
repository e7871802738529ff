/*
 * Adapts ImageCaptureCore scanner-device callbacks into .NET events that the rest of the
 * scan-capture code can subscribe to. Each overridden callback logs its entry or exit, and the
 * meaningful ones forward to a Raise method that builds the matching EventArgs and invokes the
 * event. Error callbacks turn an NSError into a ScanErrorEventArgs whose title and body come from
 * localized resource strings looked up through GetString. The resource instance is shared state:
 * the constructor or GetString may resolve it from the registered ScanCapture module when it is
 * null.
 */
using System;
using Foundation;
using CoreGraphics;
using ImageCaptureCore;
using HPResourceInstance.Abstractions;
using IXVEVO.Jarvis.Logger;
namespace IXVEVO.ExtensionsVm.ScanCapture
{
    public class MacScannerDelegate : ICScannerDeviceDelegate
    {
        private IResourceInstance _resourceInstance;
        private readonly ILogHelper _logger;
        /// <summary>
        /// Carries the location of a finished scan to DidScanEvent subscribers; both DidScanToUrl
        /// overloads fill it with the URL the device reported.
        /// </summary>
        public class DidScanEventArgs : EventArgs
        {
            public NSUrl Url { get; private set; }
            public DidScanEventArgs(NSUrl url)
            {
                this.Url = url;
            }
        }
        /// <summary>
        /// Status is typed as object because DidReceiveStatusInformation passes each raw NSObject
        /// value from the device's status dictionary, one per key.
        /// </summary>
        public class ScanStatusEventArgs : EventArgs
        {
            public object Status { get; private set; }
            public ScanStatusEventArgs(object status)
            {
                this.Status = status;
            }
        }
        /// <summary>
        /// Method names the callback that failed, so a subscriber can tell a session failure from a
        /// scan or device failure; Link defaults to an empty string because none of this class's
        /// callers pass one.
        /// </summary>
        public class ScanErrorEventArgs : EventArgs
        {
            public string Method { get; private set; }
            public string Title { get; private set; }
            public string Description { get; private set; }
            public string Link { get; private set; }
            public ScanErrorEventArgs(string method, string title, string description, string link = "")
            {
                Method = method;
                Title = title;
                Description = description;
                Link = link;
            }
        }
        /// <summary>
        /// A null resourceInstance is allowed: the registered ScanCapture instance is used instead,
        /// and GetString repeats that lookup later if it is still null here.
        /// </summary>
        public MacScannerDelegate(IResourceInstance resourceInstance, ILogHelper logger)
        {
            _resourceInstance = resourceInstance;
            if (_resourceInstance == null)
            {
                _resourceInstance =  ResourceModule.GetRegisteredInstance(ResourceModuleId.ScanCapture);
            }
            _logger = logger;
        }

        /// <summary>
        /// Every event starts with an empty delegate, so the callbacks can invoke them directly
        /// without a null check even when nothing has subscribed.
        /// </summary>
        public event EventHandler<ScanStatusEventArgs> ScanStatusEvent = delegate { };
        public event EventHandler<ScanErrorEventArgs> ScanErrorEvent = delegate { };
        public event EventHandler<DidScanEventArgs> DidScanEvent = delegate { };
        public event EventHandler<EventArgs> ScannerReadyEvent = delegate { };
        public event EventHandler<EventArgs> DidSelectFunctionUnitEvent = delegate { };        
        public event EventHandler<EventArgs> SessionOpenEvent = delegate { };
        public event EventHandler<EventArgs> ScanCompleteEvent = delegate { };
        public event EventHandler<EventArgs> OverviewScanCompleteEvent = delegate { };

        public override void CommitEditing(NSObject objDelegate, ObjCRuntime.Selector didCommitSelector, IntPtr contextInfo)
        {
           
          _logger?.LogInfo(LogLevel.Trace, "CommitEditing");
           
        }

        public override void DidBecomeAvailable(ICScannerDevice scanner)
        {
            _logger?.LogInfo(LogLevel.Trace, "DidBecomeAvailable");
        }
        /// <summary>
        /// SessionOpenEvent is raised even when the session failed, after the error event, so a
        /// subscriber to both sees the failure first and should not treat the open event alone as
        /// success.
        /// </summary>
        public override void DidOpenSession(ICDevice device, NSError error)
        {
            _logger?.LogInfo(LogLevel.Trace, "DidOpenSession :" + error?.LocalizedDescription + "ErrorCode" + error?.Code);
            if (error != null)
            {
                RaiseScanErrorEvent("DidOpenSession", GetString("ScanStatus-ScanCommunicationFailed-TitleText"), error?.LocalizedDescription);
            }
            SessionOpenEvent(this, EventArgs.Empty);
            _logger?.LogInfo(LogLevel.Trace, " Exit DidOpenSession");
        }

        public override void DidBecomeReady(ICDevice device)
        {
            Console.WriteLine("DidBecomeReady");
            _logger?.LogInfo(LogLevel.Trace, " Enter DidBecomeReady");
            ScannerReadyEvent(this, EventArgs.Empty);
            _logger?.LogInfo(LogLevel.Trace, " Exit DidBecomeReady");
        }

        /// <summary>
        /// The error is only logged here; DidSelectFunctionUnitEvent fires whether or not the unit
        /// selection succeeded.
        /// </summary>
        public override void DidSelectFunctionalUnit(ICScannerDevice scanner, ICScannerFunctionalUnit functionalUnit, NSError error)
        {
            _logger?.LogInfo(LogLevel.Trace, "DidSelectFunctionalUnit Error :" + error?.LocalizedDescription + "ErrorCode: " + error?.Code + "Failure_Reason: " + error?.LocalizedFailureReason);
            _logger?.LogInfo(LogLevel.Trace, " Enter DidSelectFunctionalUnit");
            DidSelectFunctionUnitEvent(this, EventArgs.Empty);
            _logger?.LogInfo(LogLevel.Trace, " Exit DidSelectFunctionalUnit");
            
        }

        /// <summary>
        /// No close event exists, so only a failed close reaches subscribers, through
        /// ScanErrorEvent.
        /// </summary>
        public override void DidCloseSession(ICDevice device, NSError error)
        {
            _logger?.LogInfo(LogLevel.Trace, " Enter DidCloseSession");
            Console.WriteLine("DidCloseSession");
            if (error != null)
            {
                RaiseScanErrorEvent("DidCloseSession", GetString("ScanStatus-ScanCommunicationFailed-TitleText"), error.LocalizedDescription);
            }
            _logger?.LogInfo(LogLevel.Trace, " Exit DidCloseSession");
        }

        public override void DidChange(NSKeyValueChange changeKind, NSIndexSet indexes, NSString forKey)
        {
            Console.WriteLine("DidChange");
        }
        public override void DidChange(NSString forKey, NSKeyValueSetMutationKind mutationKind, NSSet objects)
        {
            Console.WriteLine("DidChange");
        }

        public override void DidChangeName(ICDevice device)
        {
            Console.WriteLine("DidChangeName");
        }

        /// <summary>
        /// Unlike DidCompleteScan, the completion event is raised only when there is no error, so
        /// an overview failure yields an error event and nothing else.
        /// </summary>
        public override void DidCompleteOverviewScan(ICScannerDevice scanner, NSError error)
        {
            _logger?.LogInfo(LogLevel.Trace, " Enter DidCompleteOverviewScan");
            Console.WriteLine("DidCompleteOverviewScan " + error?.LocalizedDescription);
            if (error != null)
            {
                RaiseScanErrorEvent("DidCompleteOverviewScan", GetString("ScanStatus-ScanCommunicationFailed-TitleText"), error.LocalizedDescription);
            }
            else
            {
                OverviewScanCompleteEvent(this, EventArgs.Empty);
            }
            _logger?.LogInfo(LogLevel.Trace, " Exit DidCompleteOverviewScan");
        }

        public override void DidScanToBandData(ICScannerDevice scanner, ICScannerBandData data)
        {
            Console.WriteLine("DidScanToBandData");
        }

        /// <summary>
        /// Both overloads raise the same event with the URL only; the NSData in the second overload
        /// is not forwarded.
        /// </summary>
        public override void DidScanToUrl(ICScannerDevice scanner, NSUrl url)
        {
            Console.WriteLine("DidScanToUrl1 to " + url.AbsoluteString);
            RaiseDidScanEvent(url);
        }

        public override void DidScanToUrl(ICScannerDevice scanner, NSUrl url, NSData data)
        {
            Console.WriteLine("DidScanToUrl2 to " + url.AbsoluteString);
            RaiseDidScanEvent(url);
        }

        /// <summary>
        /// ScanCompleteEvent fires after any error event, so subscribers always get a completion
        /// signal and must check for a prior error themselves.
        /// </summary>
        public override void DidCompleteScan(ICScannerDevice scanner, NSError error)
        {
            Console.WriteLine("DidCompleteScan " + error?.LocalizedDescription);
            _logger?.LogInfo(LogLevel.Trace, " Enter DidCompleteScan");
            if (error != null)
            {
                RaiseScanErrorEvent("DidCompleteScan", GetString("ScanStatus-ScanCommunicationFailed-TitleText"), error?.LocalizedDescription);
            }
            ScanCompleteEvent(this, EventArgs.Empty);
            _logger?.LogInfo(LogLevel.Trace, " Exit DidCompleteScan");
        }

        /// <summary>
        /// A null error is logged and nothing is raised; otherwise the description picks one of
        /// three title and body pairs.
        /// </summary>
        public override void DidEncounterError(ICDevice device, NSError error)
        {
            _logger?.LogInfo(LogLevel.Trace, " Enter DidEncounterError");
            _logger?.LogInfo(LogLevel.Trace, "DidEncounterError Error :" + error?.LocalizedDescription + "ErrorCode" + error?.Code);
            if (error != null)
            {
                _logger?.LogInfo(LogLevel.Trace, "DidEncounterError Error is" + error.LocalizedDescription);
                if (error.LocalizedFailureReason!= null)
                {
                _logger?.LogInfo(LogLevel.Trace, "DidEncounterError LocalizedFailureReason is" + error.LocalizedFailureReason);
                }
               // string.Equals here is an exact, case-sensitive ordinal comparison against the
               // device's full description, so any other wording falls through to the generic
               // branch.
               if(!string.IsNullOrEmpty(error.LocalizedDescription) && error.LocalizedDescription.Equals("Check the document feeder for errors."))
                {
                    RaiseScanErrorEvent("DidEncounterError", GetString("ScanStatus-AdfPickFailure-TitleText"), GetString("ScanStatus-AdfPickFailure-BodyText"));
                }
               else if(!string.IsNullOrEmpty(error.LocalizedDescription) && error.LocalizedDescription.Equals("The document feeder is jammed."))
                {
                    RaiseScanErrorEvent("DidEncounterError", GetString("ScanStatus-AdfJammed-TitleText"), GetString("ScanStatus-AdfJammed-BodyText"));
                }
                else
                {
                   // The generic case keeps the device's own description as the body and only
                   // swaps in a resource title.
                   RaiseScanErrorEvent("DidEncounterError", GetString("ScanStatus-ScanCommunicationFailed-TitleText"), error.LocalizedDescription);
                }
            }
            Console.WriteLine("DidEncounterError " + error?.LocalizedDescription);
            _logger?.LogInfo(LogLevel.Trace, " Exit DidEncounterError");
        }

        public override void DidReceiveButtonPress(ICDevice device, NSString buttonType)
        {
            Console.WriteLine("DidReceiveButtonPress");
        }

        public override void DidReceiveCustomNotification(ICDevice device, NSDictionary<NSString, NSObject> notification, NSData data)
        {
            Console.WriteLine("DidReceiveCustomNotification");
        }

        /// <summary>
        /// Raises one ScanStatusEvent per non-null value, in the order the dictionary enumerates
        /// its keys, so a status with three entries produces three events. A null dictionary or a
        /// subscriber that throws ends the loop early; the exception is logged rather than rethrown
        /// into the device framework.
        /// </summary>
        public override void DidReceiveStatusInformation(ICDevice device, NSDictionary<NSString, NSObject> status)
        {
            try
            {
                Console.WriteLine("DidReceiveStatusInformation : ");
                foreach (NSString key in status.Keys)
                {
                    Console.WriteLine("status[{key}] = " + status[key]);
                    if (status[key] != null)
                    {
                        RaiseScanStatusEvent(status[key]);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger?.LogInfo(LogLevel.Trace, " Exception in DidReceiveStatusInformation" + ex);
                Console.WriteLine("DidReceiveStatusInformation exception: {0}" + ex);
            }
        }
        /// <summary>
        /// Resolves a localized string by id, resolving the resource instance lazily if the
        /// constructor could not. If no instance can be found, the null-conditional call yields
        /// null rather than a string. If the lookup throws, the exception is logged and the initial
        /// String.Empty is returned, so callers never see an exception from here.
        /// </summary>
        private string GetString(string stringId)
        {
            string retVal = String.Empty;

            if (_resourceInstance== null)
            {
                _resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.ScanCapture);
            }
                    
            try
            {
                retVal = _resourceInstance?.GetString(stringId);
            }
            catch (Exception ex)
            {
                _logger?.LogInfo(LogLevel.Trace, " Exception in GetString" + ex);
            }

            return retVal;
        }

        public override void DidRemoveDevice(ICDevice device)
        {
           
            _logger?.LogInfo(LogLevel.Trace, " DidRemoveDevice");
            Console.WriteLine("DidRemoveDevice");
        }

        /// <summary>
        /// Each Raise method always returns true and gives no sign of whether anyone handled the
        /// event; a throwing subscriber propagates out to the caller.
        /// </summary>
        public bool RaiseDidScanEvent(NSUrl url)
        {
            DidScanEvent(this, new DidScanEventArgs(url));
            return true;
        }

        public bool RaiseScanStatusEvent(Object status)
        {
            ScanStatusEvent(this, new ScanStatusEventArgs(status));
            return true;
        }

        /// <summary>
        /// Public so code outside the device callbacks can report errors through the same event.
        /// </summary>
        public bool RaiseScanErrorEvent(string method, string title, string description, string link = "")
        {
            ScanErrorEvent(this, new ScanErrorEventArgs(method, title, description, link));
            return true;
        }

    }

}
