/*
 * Declares the contract for running a setup session against a device: creating session and
 * user-session records from JSON strings, reading the setup commands for a session URL, reporting
 * each action's completion, and ending or cancelling. The settable properties hold device, session
 * data, URLs and service instances that last beyond a single call, so one implementing instance
 * carries the session's state. GetSessionUrl returns a string, and UpdateOwsSession and
 * GetSetupCommands each take a session URL string.
 */
using System;
using System.Threading.Tasks;

using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.Jarvis.Auth;
using IXVEVO.Jarvis.ServiceRouting;

using IXVEVO.Ows;

namespace IXVEVO.OwsCommunication.Abstractions
{
	public interface IOwsCommunication
	{
		DeviceDataContract CurrentDevice { get; set; }

		OwsSessionData SessionData { get; set; }

		OwsUserSessionData UserSessionData { get; set; }

		IConnectionHelper ConnectionHelper { get; set; }

		ILogonService LogonService { get; }

		OwsDefaultSettings OwsDefaultSettings { get; }

		bool IsPhone { get; set; }

		string FirstPrintUrl { get; set; }

		string UserUrlForPatch { get; set; }
		string UserSessionUrl { get; set; }

		string InstallSessionUrl { get; set; }

		long StartTime { get; set; }

		ServiceInstance NtvYetiServiceInstance { get; set; }
		ServiceInstance NtvExitOobeInstance { get; set; }
		ServiceInstance BootstrapController { get; set; }

        Task InitializeSessionData();
		String GetJsonString<T>(T data);
		Task<String> CreateOwsSession(string owsDataJson);
		Task<String> CreateUserSession(String json);

		Task<bool> UpdateOwsSession(String sessionUrl, String json);

		Task<String> GetSessionUrl(String id);

		Task<OwsActions> GetSetupCommands(String sessionUrl);

		/// <summary>
		/// When callers omit the trailing arguments, implementations receive a null session,
		/// fromUserSession false and null events.
		/// </summary>
		Task<bool> SetActionCompletion(OwsAction owsAction, CompletionCodeEnum result, object owsSession=null, Boolean fromUserSession=false,OwsEvent[] events = null);

		void EndOwsSession();

		Task DisplayError();

		Task CancelSession();

		Task<OwsDefaultSettings> GetOWSConfig();

		Task<OwsAccountCreation> CheckAccountCreation(String json);

		Task<ILogonService> InitializeLogonService(bool noOwsConfig = false, bool bForce = false);

		Task StartDownloadOfFirstPrintDoc(string firstPrintUrl);

		Task<CompletionCodeEnum> LaunchAuthBrowser(string oobeLoadUrl);

		Task InitializeUserSessionData();

		/// <summary>
		/// C# lets only the declaring class raise an event, so these two methods are how code
		/// outside an implementation fires OnUserOnboardingCompleted and ServiceEventReceived.
		/// </summary>
		void InvokeUserOnboardingCompleteEvent();
		void InvokeServiceEventReceived(string serviceId, object data);

		event OwsCommunications.UserOnboardingCompletedEventHandler OnUserOnboardingCompleted;
		event EventHandler<object> ServiceEventReceived;

		IActionCommands SaveActionCommands { get; set; }
    }
}
