/*
 * Runs sign-in and printer setup as a chain of asynchronous REST calls, each one started from the
 * previous call's completion handler: SignInToWander, then GetUserDetails, then
 * CreateAirPrintProfileID, then GetAirPrintPayload, then VerifyAirPrintSetup. GetAirPrintPayload
 * also installs the local queue through RoamInstaller and prints a test page. Every step replaces
 * the shared `request` field before sending. Results go out through POTGEvent: a failure raises
 * false and stops that step, and true is raised only when verification succeeds. The profile id is
 * kept in a static field between the create, download and verify steps.
 */
using Foundation;
using HPDiagnostics.OSX;
using System;
using System.IO;
using System.Threading.Tasks;
using WebKit;

namespace PrintOnTheGo
{
    public class WanderRestRequester
    {
        /// <summary>
        /// Each step assigns a new RESTRequester here. DataRequest and DownloadRequest build their
        /// URL request from this field, so a step must finish setting it up before calling them.
        /// </summary>
        public RESTRequester request;

        public class POTGResponseWithArgs : EventArgs
        {
            public bool Response { get; private set; }

            public POTGResponseWithArgs(bool resp)
            {
                Response = resp;
            }
        };

        /// <summary>
        /// Starts with an empty delegate, so POTGResponse can raise it without a null check.
        /// </summary>
        public event EventHandler<EventArgs> POTGEvent = delegate { };

        public delegate void CompletionCallback(NSUrlResponse response, NSError error, NSData data);

        public delegate void DownloadCompletionCallback(NSUrlResponse response, NSError error, NSUrl url);
        /// <summary>
        /// Built with an empty endpoint, so its printer URIs come from AirPrintProfile's address
        /// and resource path.
        /// </summary>
        private RoamInstaller _roamInstaller = new RoamInstaller("");
        /// <summary>
        /// Static. It is set by CreateAirPrintProfileID, then used as a path component by
        /// GetAirPrintPayload and VerifyAirPrintSetup.
        /// </summary>
        static string airPrintID;

        /**
* @discussion : SetHTTPHeaders - Add HTTPHeader to the Request.
* 
* @param : NIL
* 
* @return : NIL
*/
        void SetHTTPHeaders()
        {
            // Every step adds these same six headers after its path components and before sending.
            request.AddHeader(Headers.contentTypeApplicationJSON);
            request.AddHeader(Headers.language);
            request.AddHeader(Headers.osVersion);
            request.AddHeader(Headers.os);
            request.AddHeader(Headers.osModel);
            request.AddHeader(Headers.apikey);
        }

        /**
         * SignInToWander - Exchanges the sign-in token for the service's auth cookies.
         * @param `token` - cookie value sent with the token request.
         * @return NIL
         */
        public void SignInToWander(string token)
        {
            request = new RESTRequester(ConstantClass.ROAM_URL);
            request.SetMethod(RESTConstants.post);

            request.AddPathComponent(RESTConstants.token);

            SetHTTPHeaders();

            request.AddHeader(new NSDictionary(new NSString("Cookie"), token));

            request.AddParams(RESTConstants.scope + "=" + RESTConstants.offlineAccess);

            request.setBody(RESTConstants.grantType);

            // Taken before the request is sent, so ripCookies can remove exactly the cookies
            // stored from this moment on, including those from the token response.
            NSDate date = new NSDate();
            System.Console.WriteLine(date);

            DataRequest((response, error, data) =>
            {
                var isSuccess = ResponseHandler.StatusCodeHandler(response);

                if (isSuccess)
                {
                    // Returns null if the auth or region cookie is absent.
                    var responseToken = ripCookies(date);
                    if (!string.IsNullOrEmpty(responseToken))
                    {
                        // Runs only after ripCookies has parsed the JWT, because GetUserDetails
                        // needs WanderAuthToken.userUUID.
                        GetUserDetails();
                    }
                    else
                    {
                        POTGResponse(false);
                    }
                }

                else
                {
                    Console.WriteLine(ResponseHandler.ResponseErrorHandler(error, data));
                    POTGResponse(false);
                }
             }
            );
        }

        /**
* @discussion : GetUserDetails - API call to GET User details.
* 
* @param : NIL
* 
* @return : NIL
*/
        public void GetUserDetails()
        {
            request = new RESTRequester(ConstantClass.ROAM_URL);
            request.SetMethod(RESTConstants.get);

            request.AddPathComponent(RESTConstants.user);
            // userUUID comes from the JWT claims parsed in ripCookies during sign-in.
            request.AddPathComponent(RESTConstants.PathComponent(WanderAuthToken.userUUID));

            RESTConstants.GetCookie(request, true);

            SetHTTPHeaders();

            DataRequest((response, error, data) =>
            {
                var isSuccess = ResponseHandler.StatusCodeHandler(response);

                if (isSuccess)
                {
                    // With a success status but no body, the chain stops here and POTGEvent is not
                    // raised.
                    if (data != null)
                    {
                        var nsjson = new NSError();
                        var jsondata = NSJsonSerialization.Deserialize(data, NSJsonReadingOptions.AllowFragments, out nsjson);
                        var dic = jsondata as NSDictionary;
                        if (dic == null)
                        {
                            Console.WriteLine(nsjson?.LocalizedDescription);
                            POTGResponse(false);
                            return;
                        }

                        // ?.ToString() stores null for any key missing from the response, instead
                        // of throwing.
                        User.id = (dic.ValueForKey(new NSString("accountId")))?.ToString();
                        User.emailAddress = (dic.ValueForKey(new NSString("emailAddress")))?.ToString();
                        User.termsAcceptedOn = (dic.ValueForKey(new NSString("termsAcceptedOn")))?.ToString();
                        
                        CreateAirPrintProfileID();
                    }
                }
                else
                {
                    Console.WriteLine(ResponseHandler.ResponseErrorHandler(error, data));
                    POTGResponse(false);
                }
            });
        }

        /**
* @discussion : CreateAirPrintProfileID - API call to CreateAirPrint Profile - return profileID.
* 
* @param : NIL
* 
* @return : NIL - calls GetAirPrintPayload - to get the profile
*/
        private void CreateAirPrintProfileID()
        {
            RoamInstaller rm = new RoamInstaller("");

            // An empty string is returned if the defaults lookup fails, and it is still sent in
            // the profile body.
            var hardwareModel = rm.GetHardwareModelPListEntry();

            request = new RESTRequester(ConstantClass.ROAM_URL);
            request.SetMethod(RESTConstants.post);

            request.AddPathComponent(RESTConstants.airPrintProfile);
            request.setBody(RESTConstants.CreateProfileJSON(hardwareModel));

            RESTConstants.GetCookie(request, true);

            SetHTTPHeaders();

            DataRequest(
                (response, error, data) =>
                {
                    var isSuccess = ResponseHandler.StatusCodeHandler(response);
                    if (isSuccess)
                    {
                        var nsjson = new NSError();
                        var jsondata = NSJsonSerialization.Deserialize(data, NSJsonReadingOptions.AllowFragments, out nsjson);
                        var dic = jsondata as NSDictionary;
                        // dic?. covers a response that is not a JSON object. That case and a
                        // missing profileId both end in a false event.
                        var profileId = dic?.ValueForKey(new NSString("profileId"));
                        if (profileId == null)
                        {
                            Console.WriteLine(nsjson?.LocalizedDescription);
                            POTGResponse(false);
                            return;
                        }

                        airPrintID = profileId.ToString();

                        if (!string.IsNullOrEmpty(airPrintID))
                        {
                            GetAirPrintPayload();
                        }
                    }
                    else
                    {
                        Console.WriteLine(ResponseHandler.ResponseErrorHandler(error, data));
                        POTGResponse(false);
                    }
                });
        }

        /**
         * GetAirPrintPayload -  Gets invoked by Create AirPrint Profile
         * AirPrint Profile returns payload 
         * @return NIL
         */
        private void GetAirPrintPayload()
        {
            request = new RESTRequester(ConstantClass.ROAM_URL);
            request.SetMethod(RESTConstants.get);
            request.AddPathComponent(RESTConstants.downloadAirPrintProfile);
            request.AddPathComponent(RESTConstants.PathComponent(RESTConstants.file));
            request.AddPathComponent(RESTConstants.PathComponent(airPrintID));

            RESTConstants.GetCookie(request,false);
            SetHTTPHeaders();
            // The lambda is async, so the 10-second wait below does not block the callback's
            // return. Verification resumes later on another thread.
            DownloadRequest(async (response, error, url) =>
            {
                var isSuccess = ResponseHandler.StatusCodeHandler(response);

                if (isSuccess)
                {
                    ProfileHandler profileHandler = new ProfileHandler();

                    var filePath = url.AbsoluteString;
                    filePath = filePath.Replace("file://", "");

                    // A missing file raises a failure and ends the chain.
                    if (File.Exists(filePath))
                    {
                        profileHandler.Getpayload(filePath);
                    }
                    else
                    {
                        Console.WriteLine("Profile File not Exist");
                        POTGResponse(false);
                        return;
                    }

                    // Each install step returns an empty string on success. Only then does the
                    // next one run: PPD generation, then lpadmin, then the test print.
                    var resultPPDFile = _roamInstaller.CreatePPDFile();
                    if (string.IsNullOrEmpty(resultPPDFile))
                    {
                        var resultSetupAirPrint = _roamInstaller.SetupAirPrintPrinterTask();
                        if (!string.IsNullOrEmpty(resultSetupAirPrint))
                        {
                            Console.WriteLine(resultSetupAirPrint);
                            POTGResponse(false);
                        }
                        else
                        {
                            // TestPrintPage returns lp's stderr, so an empty string means the job
                            // was accepted without error text.
                            var resultTestPrint = _roamInstaller.TestPrintPage();
                            if (string.IsNullOrEmpty(resultTestPrint))
                            {
                                //wait before you hit COMPLETE
                                await Task.Delay(TimeSpan.FromSeconds(10));
                                VerifyAirPrintSetup();
                            }
                            else
                            {
                                Console.WriteLine(resultTestPrint);
                                POTGResponse(false);
                            }
                        }
                    }
                    else
                    {
                        Console.WriteLine(resultPPDFile);
                        POTGResponse(false);
                    }
                }
                else
                {
                    POTGResponse(false);
                    Console.WriteLine("Unkown error occured");
                }
            });
        }

        /**
* @discussion : VerifyAirPrintSetup - API call to VerifyAirPrint installation
* 
* @param : NIL
* 
* @return : NIL
*/
        public void VerifyAirPrintSetup()
        {
            request = new RESTRequester(ConstantClass.ROAM_URL);
            request.SetMethod(RESTConstants.post);
            request.AddPathComponent(RESTConstants.verifyAirPrintSetup);
            request.AddPathComponent(RESTConstants.PathComponent(airPrintID));

            RESTConstants.GetCookie(request, true);
            SetHTTPHeaders();

            DataRequest((response, error, data) => 
            {
                var isSuccess = ResponseHandler.StatusCodeHandler(response);
                if (isSuccess)
                {
                    // invoke POTG
                    POTGResponse(true);
                }
                else
                {
                    POTGResponse(false);
                    ResponseHandler.ResponseErrorHandler(error, data);
                }
            });
        }

        /// <summary>
        /// Sends the current `request` on the shared session and returns at once. The handler runs
        /// later on the session's thread.
        /// </summary>
        public void DataRequest(CompletionCallback completionHandler)
        {
            var urlRequest = request.CreateURLRequest();

            var dataTask = NSUrlSession.SharedSession.CreateDataTask(urlRequest, (data, response, error) =>
            {
                // No response usually means a transport failure. Here the event is raised with
                // false, and completionHandler is still called below, so the step's own failure
                // path may raise false a second time.
                if (response == null)
                {
                    POTGResponse(false);
                    Console.WriteLine(error?.LocalizedFailureReason);
                }
                else
                {                                       
                    Console.WriteLine(data);
                }
                
                completionHandler(response, error, data);
            });
            dataTask.Resume();
        }

        /**
* @discussion : Performs download task, downloads and returns file path at completion callback as url.
* 
* @param 1 : completionHandler - a completion callback supplied by the caller, 
* containing NSUrlResponse, NSError, NSUrl
* 
* @return : Calls the supplied callback - on completion.
*/
        public void DownloadRequest(DownloadCompletionCallback completionHandler)
        {
            var urlRequest = request.CreateURLRequest();
            // The url passed to the callback is a temporary file that holds the downloaded body.
            var downloadtask = NSUrlSession.SharedSession.CreateDownloadTask(urlRequest, (url, response, error) =>
            {
                if (response == null)
                {
                    Console.WriteLine(error?.LocalizedDescription);
                    POTGResponse(false);
                }
                else
                {
                    Console.WriteLine(url);
                }

                completionHandler(response, error, url);
            });
            downloadtask.Resume();
        }

        /// <summary>
        /// Scans the shared cookie storage for the auth and region cookies. If a name appears more
        /// than once, the last match wins.
        /// </summary>
        private string ripCookies(NSDate date)
        {
            NSHttpCookie wanderAuthCookie = null;
            NSHttpCookie regionCookie = null;

            var jar = NSHttpCookieStorage.SharedStorage;
            var cookies = jar.Cookies;
            foreach (var c in cookies)
            {
                if (c.Name == RESTConstants.wanderAuthToken)
                {
                    wanderAuthCookie = c;
                }
                if (c.Name == RESTConstants.wanderRegionToken)
                {
                    regionCookie = c;
                }
            }

            //clear cookies from since date - so no other api calls are affected, with these auth & region tokens.
            jar.RemoveCookiesSinceDate(date);

            if (wanderAuthCookie == null || regionCookie == null)
            {
                return null;
            }

            string authinfo = wanderAuthCookie.Value;

            var authTokenInfo = new WanderAuthToken();
            // Parsing fills WanderAuthToken's static claims, such as userUUID, which the next
            // request needs.
            authTokenInfo.ParseJWTToken(authinfo);
            WanderAuthToken.regionToken = regionCookie.Value;
            return wanderAuthCookie.Value;
        }

        /// <summary>
        /// Raises the event on the calling thread, which for network callbacks is the session's
        /// background thread.
        /// </summary>
        public void POTGResponse(bool resp)
        {
            POTGEvent(this, new POTGResponseWithArgs(resp));
        }

    }
}
