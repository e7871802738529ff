/*
 * Hands a printer's setup coordination to its control panel. A set call first requests
 * ControlPanelWaiting, then the method polls the setup status until the printer reports that
 * state. Both calls go through the device manager's operation service for CurrentDevice, and each
 * poll passes the shared _valve in its options. The enum lists phases of a connection page and
 * their error states; the method shown does not use it.
 */
using System;
using System.Threading.Tasks;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.Logger;

namespace IXVEVO.ExtensionsVm.OobeSetup
{
	public partial class OobeSetupHelper : IXVEVO.ExtensionsVm.OobeSetup.Abstractions.IOobeSetupHelper
	{
		public enum ConnectionPageStates
		{
			Start = 0,
			ConnectingToPrinter = 1,
			GettingWifiNetworks = 2,
			SettingActiveProfile = 3,
			SettingBleWifiConfig = 4,
			BleResetWifi = 5,
			ObtainingIpAddress = 6,
			Disconnecting = 7,
			End = 8,
			ErrorConnectingToPrinter = 9,
			ErrorGettingWifiNetworks = 10,
			ErrorSettingActiveProfile = 11,
			ErrorSettingBleWifiConfig = 12,
			ErrorBleResetWifi = 13,
			ErrorObtainingIpAddress = 14,
			ErrorDisconnecting = 15,
			BleResetStart = 16,
			BleResetSuccess = 17,
		};

		/// <summary>
		/// Asks the printer to hand setup to its control panel, then polls until it reports
		/// ControlPanelWaiting. Returns false if the initial set call fails or the printer does
		/// not reach ControlPanelWaiting before the polls run out.
		/// </summary>
		public async Task< bool > SetupSignalingService()
		{
			this.Logger?.LogEnter();
			bool succeeded = false;
			// The callback only logs the response; only the boolean result decides whether polling
			// starts.
			succeeded = await this.DeviceManager.DeviceOperationService.SetCdmSetupStatus( this.CurrentDevice,
				(resp) =>
				{
					this.Logger?.LogInfo( LogLevel.Verbose, () =>
				$"  \n ====================================================\n response:\n" +
				Newtonsoft.Json.JsonConvert.SerializeObject( resp, Newtonsoft.Json.Formatting.Indented ) +
				$"\n\n ====================================================\n" );
				},
				ClientCoordination.ControlPanelWaiting
			);

			if ( succeeded )
			{
				JsonResponseResult resp = null;
				bool setupComplete = false;
				bool swSetupComplete = false;
				// Seeded with a value other than ControlPanelWaiting, so the loop below always
				// runs at least once.
				ClientCoordination clientCoordination = ClientCoordination.CdmLedmWaiting;
				// The pre-decrement in the loop test allows at most four polls: the counter
				// becomes 4, 3, 2 and 1, and the loop stops at 0.
				var remainingRetries = 5;
				// Polling continues while the last poll failed or reported any other coordination
				// state, so a failed poll is retried rather than ending the method.
				while ( ( ( succeeded == false ) || ( succeeded && ( clientCoordination != ClientCoordination.ControlPanelWaiting ) ) ) && --remainingRetries > 0 )
				{
					// Each lambda assigns the matching local declared above, so the loop test and
					// the logs read this poll's values.
					succeeded = await DeviceManager.DeviceOperationService.GetCdmSetupStatus( this.CurrentDevice,
						resp_ => resp = resp_,
						setupComplete_ => setupComplete = setupComplete_,
						swSetupComplete_ => swSetupComplete = swSetupComplete_,
						clientCoordination_ => clientCoordination = clientCoordination_,
						null
						, new DeviceOperationOptions { Valve = _valve }
					);
					Logger?.LogInfo( LogLevel.Verbose, () =>
						$"GetCdmSetupStatus({CurrentDevice.SerialNumber}) returned {succeeded} \n" +
						$"setupComplete {setupComplete}\n" +
						$"swSetupComplete {swSetupComplete}\n" +
						$"clientCoordination: {clientCoordination}\n" +
						$"{resp}" );
					// The one-second delay also follows a fourth poll that misses, so a full
					// timeout spends about four seconds waiting plus the call time.
					if ( clientCoordination != ClientCoordination.ControlPanelWaiting )
					{
						await Task.Delay( 1000 );
					}
				}
				// Checked again after the loop because running out of retries leaves either a
				// failed poll or the wrong state.
				if ( ( succeeded == true ) && ( clientCoordination == ClientCoordination.ControlPanelWaiting ) )
				{
					if ( resp != null )
					{
						Logger?.LogInfo( LogLevel.Verbose, () =>
					$"  \n ====================================================\n" +
						$"GetCdmSetupStatus() succeeded and get json:\n" +
						Newtonsoft.Json.JsonConvert.SerializeObject( resp,
						Newtonsoft.Json.Formatting.Indented ) + "\n" +
					$"\n\n ====================================================\n" );
					}
					else
					{
						Logger?.LogInfo( LogLevel.Verbose, "GetCdmSetupStatus() succeeded, but response was null. Assuming LEDM" );
					}
				}
				else
				{
					Logger?.LogError( "Timed-out waiting for the clientCoordination to transition to ControlPanelWaiting." );
					// Forced to false so that a successful poll with the wrong state still counts
					// as failure.
					succeeded = false;
				}
			}
			else
			{
				this.Logger?.LogError( "SetCdmSetupStatus(ControlPanelWaiting) failed." );
			}
			this.Logger?.LogExit( () => $"Success: {succeeded}" );
			return succeeded;
		}
	}
}
