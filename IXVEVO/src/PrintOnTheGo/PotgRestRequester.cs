/*
 * Sets up a print queue for a Roam endpoint through a chain of asynchronous REST calls and local
 * installer steps, and reports the outcome only through POTGEvent. CreatePotgQueueFromEndpoint
 * stores the queue name and endpoint, sets the static auth token and fetches user/self. Its
 * callback calls CreateAirPrintProfileID, whose callback calls GetAirPrintPayload; that method
 * installs the printer, prints a test page and, ten seconds later, calls VerifyAirPrintSetup.
 * Every step replaces the shared _request and reads _queueName, _endPoint and _roamInstaller, so a
 * second setup started on the same instance overwrites the first one's state. Failures log and
 * raise false, and only a successful verify raises true.
 */
using System;
using System.Threading.Tasks;
using Foundation;
using IXVEVO.ExtensionsVm.Conventions;
using IXVEVO.Jarvis.Logger;
using PrintCore;

namespace PrintOnTheGo
{
    public class PotgRestRequester
    {
        /// <summary>
        /// May be null; every use goes through the null-conditional operator.
        /// </summary>
        private ILogHelper _logHelper;
        /// <summary>
        /// Starts with an empty delegate, so raising the event with no subscribers does not throw.
        /// </summary>
        public event EventHandler<EventArgs> POTGEvent = delegate { };
        private string _friendlyName;
        private string _queueName;
        private string _endPoint;
        /// <summary>
        /// Rebuilt by each step; DataRequest builds the URL request from whatever this holds when
        /// it is called.
        /// </summary>
        private RESTRequester _request;
        /// <summary>
        /// Created per endpoint by CreatePotgQueueFromEndpoint; DeletePotgQueues creates one with
        /// an empty endpoint if none exists yet.
        /// </summary>
        private RoamInstaller _roamInstaller;

        /// <summary>
        /// Turns a queue name into the system printer name, e.g. "Office Printer 2" becomes
        /// "Office_Printer_2"; install, test print and removal all use this form.
        /// </summary>
        private System.Func<string,string> SystemName = (name) => { return name.Replace(" ","_"); };
        /// <summary>
        /// Event payload carrying success and the queue name; subscribers cast the EventArgs to
        /// this type to read them.
        /// </summary>
        public class POTGResponseWithArgs : System.EventArgs
        {
            public bool Response { get; private set; }
            public string QueueName { get; private set; }
            public POTGResponseWithArgs(bool resp,string queueName)
            {
                Response = resp;
                QueueName = queueName;
            }
        }

        public PotgRestRequester(ILogHelper logHelper)
        {
            _logHelper = logHelper;
        }

        /// <summary>
        /// Compares the name as given, exact and case-sensitive, with no underscore conversion,
        /// against the printers that PMServer.CreatePrinterList returns.
        /// </summary>
        public bool PotgQueueExists(string queueName)
        {
            var result = false;
            PMPrinter[] printerList;
            PMServer.CreatePrinterList(out printerList);
            var printers = new System.Collections.Generic.List<PMPrinter>(printerList);
            if (printers.Count > 0)
            {
                result = printers.Exists((printer) => {
                    return printer.Name.Equals(queueName);
                });
            }
            return result;
        }

        public void DeletePotgQueues(System.Collections.Generic.List<string> queueNames)
        {
            if(_roamInstaller == null)
            {
                _roamInstaller = new RoamInstaller("");
            }

            // Each name is converted with SystemName before removal; an empty list does nothing.
            foreach (var queue in queueNames) {
				_roamInstaller.RemoveInstalledPrinter(SystemName(queue));
			}
        }

        public void CreatePotgQueueFromEndpoint(string userToken, string userId, string friendlyName, string queueName, string endPoint)
        {
            if (endPoint.StartsWith("ipps://"))
            {
                endPoint = endPoint.Replace("ipps://", "");
            }
            else if (endPoint.StartsWith("https://"))
            {
                endPoint = endPoint.Replace("https://", "");
            }

            _friendlyName = friendlyName;
            _queueName = queueName;
            _endPoint = endPoint;
            _roamInstaller = new RoamInstaller(endPoint);

            // Token fields are set only when a token is passed; otherwise the static values from
            // an earlier call stay in use.
            if (!string.IsNullOrEmpty(userToken))
            {
                var token = new WanderAuthToken();
                WanderAuthToken.authToken = userToken;
                WanderAuthToken.userUUID = userId;
                WanderAuthToken.regionToken = CommonConventionsPerServer.Singleton.ROAM_REGION;
            }
            
            // GET base + "api/v1/" + "user/self", sent with the region cookie, a Bearer
            // Authorization header and the fixed headers.
            _request = new RESTRequester(ConstantClass.ROAM_URL);
            _request.SetMethod(RESTConstants.get);
            _request.AddPathComponent(RESTConstants.userself);
            RESTConstants.GetAuthentication(_request, true);
            SetHTTPHeaders();

            this.DataRequest((response, error, data) =>
            {
                if (ResponseHandler.StatusCodeHandler(response))
                {
                    if(data != null)
                    {
                        NSError serialisationError = null;
                        // The "as NSDictionary" cast means a JSON array or fragment is treated as
                        // a failure, the same as a parse error.
                        NSObject dict = NSJsonSerialization.Deserialize(data, NSJsonReadingOptions.AllowFragments, out serialisationError) as NSDictionary;
                        if (dict == null)
                        {
                            _logHelper?.LogError(string.Format("POTG - {0} : {1}", RESTConstants.userself, serialisationError?.LocalizedDescription));
                            POTGResponse(false, _queueName);
                            return;
                        }
                        User.id = dict.ValueForKey(new NSString("accountId"))?.ToString();
                        User.emailAddress = dict.ValueForKey(new NSString("emailAddress"))?.ToString();
                        User.termsAcceptedOn = dict.ValueForKey(new NSString("termsAcceptedOn"))?.ToString();
                        // The chain continues only on a 2xx status with a parsed body.
                        CreateAirPrintProfileID();
                    }
                }
                else
                {
                    var reqFailMessage = string.Format("POTG - {0} ({1}) : {2}", RESTConstants.userself,(response as NSHttpUrlResponse)?.StatusCode ,ResponseHandler.ResponseErrorHandler(error, data));
                    _logHelper?.LogError(reqFailMessage);
                    POTGResponse(false, _queueName);
                }
            });
        }

        /// <summary>
        /// Called once on each freshly built RESTRequester, so no header is merged with an earlier
        /// value.
        /// </summary>
        private void SetHTTPHeaders()
        {
            _request.AddHeader(Headers.contentTypeApplicationJSON);
            _request.AddHeader(Headers.language);
            _request.AddHeader(Headers.osVersion);
            _request.AddHeader(Headers.os);
            _request.AddHeader(Headers.osModel);
            _request.AddHeader(Headers.apikey);
        }

        private void CreateAirPrintProfileID()
        {
            _request = new RESTRequester(ConstantClass.ROAM_URL);
            _request.SetMethod(RESTConstants.post);
            _request.AddPathComponent(RESTConstants.airPrintProfile);
            // The body sends the endpoint's last path segment as deviceId.
            _request.setBody(RESTConstants.CreateProfileJSON(_queueName, _endPoint));
            RESTConstants.GetAuthentication(_request, true);
            SetHTTPHeaders();

            this.DataRequest((response, error, data) =>
            {
                if (ResponseHandler.StatusCodeHandler(response))
                {
                    NSError serialisationError = null;
                    var dict = data == null ? null : NSJsonSerialization.Deserialize(data, NSJsonReadingOptions.AllowFragments, out serialisationError) as NSDictionary;
                    // Missing data, a non-dictionary body and a missing profileId all fail here.
                    // When the JSON parsed, serialisationError is null and the logged description
                    // is empty.
                    if (dict?.ValueForKey(new NSString("profileId")) == null)
                    {
                        _logHelper?.LogError(string.Format("POTG - {0} : {1}", RESTConstants.airPrintProfile, serialisationError?.LocalizedDescription));
                        POTGResponse(false, _queueName);
                        return;
                    }

                    var airPrintID = dict.ValueForKey(new NSString("profileId")).ToString();
                    if (!string.IsNullOrEmpty(airPrintID))
                    {
                        GetAirPrintPayload(airPrintID);
                    }
                }
                else
                {
                    var createFailMessage = string.Format("POTG - {0} ({1}): {2}", RESTConstants.airPrintProfile, (response as NSHttpUrlResponse)?.StatusCode, ResponseHandler.ResponseErrorHandler(error, data));
                    _logHelper?.LogError(createFailMessage);
                    POTGResponse(false, _queueName);
                }
            });
        }

        private void GetAirPrintPayload(string airPrintID)
        {
            // Installer methods here return an error string, and empty means success; only an
            // empty result from each step leads on to the next.
            string potgPPD = _roamInstaller.CreatePPDFile();
            if (string.IsNullOrEmpty(potgPPD))
            {
                string installerErr = _roamInstaller.SetupAirPrintPrinterTask(_queueName, SystemName(_queueName));
                if (!string.IsNullOrEmpty(installerErr))
                {
                    var ppdError = string.Format("POTG - {0} : {1}" , RESTConstants.downloadAirPrintProfile, installerErr);
                    _logHelper?.LogError(ppdError);
                    POTGResponse(false, _queueName);
                }
                else
                {
                    var testPrintError = _roamInstaller.TestPrintPage(SystemName(_queueName));
                    if (string.IsNullOrEmpty(testPrintError))
                    {
                        // Verification runs on a thread-pool task, ten seconds after the test page
                        // was sent, without blocking the caller.
                        Task.Run(async () =>
                        {
                           await Task.Delay(TimeSpan.FromSeconds(10));
                           VerifyAirPrintSetup(airPrintID);
                       });
                    }
                    else
                    {
                        _logHelper?.LogError("POTG - " + testPrintError);
                        POTGResponse(false, _queueName);
                    }
                }
            }
            else
            {
                var ppdError = string.Format("POTG - {0} : {1}", RESTConstants.downloadAirPrintProfile, potgPPD);
                _logHelper?.LogError(ppdError);
                POTGResponse(false, _queueName);
            }
        }

        private void VerifyAirPrintSetup(string airPrintID)
        {
            _request = new RESTRequester(ConstantClass.ROAM_URL);
            _request.SetMethod(RESTConstants.post);
            _request.AddPathComponent(RESTConstants.verifyAirPrintSetup);
            // PathComponent adds the slash, so the path becomes "verifyAirPrintSetup/42" for id
            // "42".
            _request.AddPathComponent(RESTConstants.PathComponent(airPrintID));
            RESTConstants.GetAuthentication(_request, true);
            SetHTTPHeaders();

            this.DataRequest((response, error, data) =>
            {
                if (ResponseHandler.StatusCodeHandler(response))
                {
                    // Any 2xx response counts as a verified setup.
                    POTGResponse(true, _queueName);
                }
                else
                {
                    var verifyFailMessage = string.Format("POTG - Failed verify AirPrint setup ({0}) : {1}", (response as NSHttpUrlResponse)?.StatusCode, _queueName);
                    _logHelper?.LogError(verifyFailMessage);
                    ResponseHandler.ResponseErrorHandler(error, data);
                    POTGResponse(false, _queueName);
                }
            });
        }

		/// <summary>
		/// Argument order is (response, error, data), unlike NSUrlSession's (data, response,
		/// error); DataRequest reorders them.
		/// </summary>
		public delegate void CompletionCallback(NSUrlResponse response, NSError error, NSData data);

		public delegate void DownloadCompletionCallback(NSUrlResponse response, NSError error, NSUrl url);

		/// <summary>
		/// A null response means the transfer itself failed. False is raised here, and the handler
		/// is still called afterwards.
		/// </summary>
		private void DataRequest(CompletionCallback completionHandler)
		{
			var req = _request.CreateURLRequest();
			NSUrlSession.SharedSession.CreateDataTask(req, (data,response,error)=>{
				if (response == null)
				{
					POTGResponse(false, _queueName);
				}
				completionHandler(response, error, data);
			}).Resume();
		}

		/// <summary>
		/// Same flow as DataRequest, but for a download task that hands back a file URL.
		/// </summary>
		private void DownloadRequest(DownloadCompletionCallback completionHandler)
		{ 
			var req = _request.CreateURLRequest();
			NSUrlSession.SharedSession.CreateDownloadTask(req,(url,response,error)=>{
				if (response == null)
				{
					POTGResponse(false, _queueName);
				}
				completionHandler(response,error,url);
			}).Resume();
		}

        /// <summary>
        /// Public, so code outside the chain can raise the event with its own result.
        /// </summary>
        public void POTGResponse(bool resp,string queueName)
        {
            POTGEvent(this, new POTGResponseWithArgs(resp,queueName));
        }
    }
}
