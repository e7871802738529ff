using IXVEVO.Jarvis.DeviceSvcs.BaseCommunication;

namespace IXVEVO.ExtensionViewModels.CommonUi
{
    /// <summary>
    /// The device sign-in view model of the program, registered at its start; the device layer
    /// asks it when the printer refuses a request for want of its PIN or password.
    /// </summary>
    public static class DeviceAuthenticationRegister
    {
        public static DeviceAuthenticationVm Instance { get; private set; }

        public static void Register(DeviceAuthenticationVm deviceAuthentication)
        {
            Instance = deviceAuthentication;
            BaseProtocolProvider.AskForCredentials = deviceAuthentication == null ? null : deviceAuthentication.CredentialsForAsync;
        }
    }
}
