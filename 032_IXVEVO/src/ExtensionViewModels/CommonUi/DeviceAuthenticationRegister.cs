namespace IXVEVO.ExtensionViewModels.CommonUi
{
    /// <summary>
    /// The device sign-in view model of the program, registered at its start.
    /// </summary>
    public static class DeviceAuthenticationRegister
    {
        public static DeviceAuthenticationVm Instance { get; private set; }

        public static void Register(DeviceAuthenticationVm deviceAuthentication)
        {
            Instance = deviceAuthentication;
        }
    }
}
