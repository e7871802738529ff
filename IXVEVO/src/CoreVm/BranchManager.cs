/*
 * Sends two kinds of JSON POST to Branch. The open call returns deep-link data, and the
 * custom-event call returns success or failure. Both read the key and secret from
 * CommonConventionsPerServer.Singleton and call InitializeProtocolCapability before posting. Both
 * catch every exception and only log it, so callers see null or false instead of an error.
 * TalkToBranchIO also leaves IsBranchResponded and BranchIoOpenResponse on the instance for
 * callers to read afterwards.
 */
namespace IXVEVO.CoreVm {
	using IXVEVO.Jarvis.Logger;
	using Newtonsoft.Json;
	using System;
	using IXVEVO.Jarvis.SysUtils;
	using IXVEVO.Jarvis.Http;
	using System.Threading.Tasks;
	using System.Threading;
	using System.Text;
	using System.Net.Http;
	using IXVEVO.ExtensionsVm.Conventions;

	public class BranchManager{

		private const string BRANCH_CUSTOM_EVENT_URL = "https://api.branch.io/v2/event/custom";
		private const string BRANCH_IO_URL = "https://api2.branch.io/v1/open";
		/// <summary>
		/// Sent as the os field in both requests. The constructor overwrites it with its os
		/// argument.
		/// </summary>
		private string _os = "WINDOWS";

		private IHPSystemUtilities _hpSystemUtilities;
		private IHttpProvider _httpProvider;
		private ILogHelper _logHelper;

		/// <summary>
		/// Holds the cleaned data string from the last open reply that carried data. A later call
		/// that fails does not clear it.
		/// </summary>
		public string BranchIoOpenResponse { get; set; }
		/// <summary>
		/// Reset to false at the start of each TalkToBranchIO call. It is set to true as soon as
		/// any HTTP response arrives, even one with an error status.
		/// </summary>
		public bool IsBranchResponded;
		public BranchManager(string os, IHPSystemUtilities hPSystemUtilities, IHttpProvider httpProvider, ILogHelper logHelper){
			_os = os;
			_hpSystemUtilities = hPSystemUtilities;
			_httpProvider = httpProvider;
			_logHelper = logHelper;
		}

		/*
		**	Method to talk to Branch IO. To get google maps like deep links to specific content within app.
		*/
		public async Task<BranchRespose> TalkToBranchIO(string linkId)
		{
			try
			{
				_logHelper?.LogEnter(linkId);

				IsBranchResponded = false;
				string requestUri = BRANCH_IO_URL;

				string clientId = CommonConventionsPerServer.Singleton.BRANCH_CLIENT_ID;
				string clientSecret = CommonConventionsPerServer.Singleton.BRANCH_CLIENT_SECRET;

				//initialize
				_httpProvider.InitializeProtocolCapability(requestUri, true);

				string mac = _hpSystemUtilities.SystemInfo.GetMacAddress();
			
				//Ugly workaround - because of bug from core code exposed for Pepper
				mac = mac.Replace("-", ":");

				string payload = string.Empty;
				// With a link id, the body also carries link_identifier and the awaited
				// os_version. Without one, both are left out.
				if (!string.IsNullOrEmpty(linkId)){
					payload = JsonConvert.SerializeObject(new {
						branch_key = clientId, 
						branch_secret = clientSecret, 
						is_referrable = true, 
						app_version = _hpSystemUtilities.SystemInfo.GetAppVersion(true), 
						os = _os, hardware_id = mac, 
						os_version = await _hpSystemUtilities.SystemInfo.GetOsVersion(), link_identifier = linkId });
				}else{
					payload = JsonConvert.SerializeObject(new {
						branch_key = clientId, 
						branch_secret = clientSecret, 
						is_referrable = true, 
						hardware_id = mac,  
						app_version = _hpSystemUtilities.SystemInfo.GetAppVersion(true), os = _os });
				}
				// Masks the secret before logging. The empty check is needed because
				// string.Replace throws ArgumentException when the value to replace is empty.
				string loggedPayload = string.IsNullOrEmpty(clientSecret) ? payload : payload.Replace(clientSecret, "***");
				_logHelper?.LogInfo(LogLevel.Verbose, ()=>$"Branch request payload = {loggedPayload}");

				var content = _httpProvider.CreateContent(payload);
				content.ContentTypeHeader = "application/json";
				using (var responseMessage = await _httpProvider.PostAsync(requestUri, content, CancellationToken.None, new TimeSpan(0, 0, 0)))
				{
					if (responseMessage != null)
					{
						_logHelper?.LogInfo(LogLevel.Info, "Branch response status = "+ responseMessage.StatusCode);
						// Set before EnsureSuccessStatusCode, so a 4xx or 5xx reply still counts
						// as responded. The status check then throws into the catch, and the
						// method returns null.
						IsBranchResponded = true;
						responseMessage.EnsureSuccessStatusCode();

						string msgContent = await responseMessage.Content.ReadAsStringAsync();

						_logHelper?.LogExit(()=>"Success: Branch response json =  " + msgContent);

						// Only the envelope is read here. The deep-link fields are inside the data
						// string.
						var response = JsonConvert.DeserializeObject<BranchData>(
							msgContent,
							new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

						if (response?.data != null)
						{
							_logHelper?.LogInfo(LogLevel.Info, () => $"Data raw = {response?.data}");
							string data = Convert.ToString(response?.data);

							_logHelper?.LogInfo(LogLevel.Info, () => $"Data before = {data}");
							var sb = new StringBuilder();

							// Removes every '+', '#', '~' and '$' anywhere in the text, in keys
							// and values alike. For example,
							// {"+is_first_session":true,"~channel":"c"} becomes
							// {"is_first_session":true,"channel":"c"}, which now matches the
							// BranchRespose properties. A '#' inside a URL value is removed as
							// well.
							foreach (Char ch in data)
							{
								if (ch != '+' && ch != '#' && ch != '~' && ch != '$')
								{
									sb.Append(ch);
								}
							}
							_logHelper?.LogInfo(LogLevel.Info, () => $"Data after cleaning up special chars = {sb}");

							data = sb.ToString();
							// Stored before the second deserialization, so the cleaned text is
							// kept even if parsing it throws.
							BranchIoOpenResponse = data;

							// If the text is JSON null, dataResponse is null. The member access
							// below then throws into the catch, and the method returns null.
							BranchRespose dataResponse = JsonConvert.DeserializeObject<BranchRespose>(data,
								new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

							 _logHelper?.LogInfo(LogLevel.Info, () => $"Data in Branch = {dataResponse}");

							string deeplink_path = dataResponse.deeplink_path;

							_logHelper?.LogInfo(LogLevel.Info, () => $"Branch Navigation = " + dataResponse.deeplink_path + " ProductNumber = " + dataResponse.productnumber);

							return dataResponse;
						}
						else
							_logHelper?.LogInfo(LogLevel.Info, "Failed to get data from branch");
					}
					else
						_logHelper?.LogInfo(LogLevel.Info, "Branch response is null");
				}
			}
			catch (Exception e)
			{
				_logHelper?.LogException("BranchTalk Failed", e);
			}

			// Reached when the response is null, when the envelope has no data, or after any
			// caught exception.
			return null;
		}
		/// <summary>
		/// Returns true only when a response arrives and its status is a success. The link id is
		/// only logged. The identity is sent twice, as developer_identity and as custom_data.
		/// </summary>
		public async Task<bool> SendCustomEventToBranch(string linkId, string eventName, string identity)
		{
			bool isSuccess = false; 
			try
			{
				_logHelper?.LogEnter(()=>"linkId : "+linkId + " eventName : "+ eventName +" identity : "+ identity);
				string requestUri = BRANCH_CUSTOM_EVENT_URL;
				string clientId = CommonConventionsPerServer.Singleton.BRANCH_CLIENT_ID;
				string clientSecret = CommonConventionsPerServer.Singleton.BRANCH_CLIENT_SECRET;

				//initialize
				_httpProvider.InitializeProtocolCapability(requestUri, true);

				// The event name fills both name and customer_event_alias. Unlike the open call,
				// this body carries the key but not the secret.
				CustomEvent customEvent = new CustomEvent
				{
					name = eventName,
					customer_event_alias = eventName,
					branch_key = clientId,
					user_data = new UserData
					{
						os = _os,
						os_version =  await _hpSystemUtilities.SystemInfo.GetOsVersion(),
						app_version = _hpSystemUtilities.SystemInfo.GetAppVersion(true),
						developer_identity = identity,
						country= _hpSystemUtilities.SystemInfo.GetCurrentRegion(),
						language = _hpSystemUtilities.SystemInfo.GetCurrentLanguage(),
					},
					custom_data = new CustomData
					{
						custom_data = identity
					}
				};
				string payload = JsonConvert.SerializeObject(customEvent);

				_logHelper?.LogInfo(LogLevel.Verbose, () => $"Branch custom event request = {payload}");

				var content = _httpProvider.CreateContent(payload);
				content.ContentTypeHeader = "application/json";

				using (var httpResponse = await _httpProvider.PostAsync(requestUri, content, CancellationToken.None, new TimeSpan(0, 0, 0)))
				{
					if (httpResponse != null)
					{
						_logHelper?.LogInfo(LogLevel.Info, "Branch custom event response status = " + httpResponse.StatusCode);
						httpResponse.EnsureSuccessStatusCode();
						// Runs only if EnsureSuccessStatusCode did not throw, so an error status
						// leaves the result false.
						isSuccess = true;
					}else{
						_logHelper?.LogInfo(LogLevel.Info, "Branch response is null");
					}
				}
			}
			catch (Exception e)
			{
				_logHelper?.LogException("Branch send custom event failed", e);
			}
			finally
			{
				// Runs on every path, including after a caught exception, so each LogEnter has a
				// matching LogExit.
				_logHelper?.LogExit("");
			}
			return isSuccess;
		}
	}
}
