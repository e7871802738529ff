namespace IXVEVO.Constants
{
    public static class Constants
    {
        /// <summary>
        /// The model name a USB printer gets when it is added during set-up before its real
        /// model is read.
        /// </summary>
        public const string CompleteSetupUsbDefaultModelName = "USB Printer";
    }
}
