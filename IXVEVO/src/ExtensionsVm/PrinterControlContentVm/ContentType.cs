/*
 * Lists kinds of content, with Unknown as the zero default.
 */
namespace IXVEVO.ExtensionsVm.PrinterControlContentVm
{
	public enum ContentType
	{
		Unknown,
		WelcomeContent,
		OobeAgreement,
		OptinSettings,
		DataTransmissionOptin,
		PinToStart,
		ManageSettingsWv,
		PrinterSettingsWv,
        DeleteAccountWv,
		/// <summary>
		/// Json, AgreementContent and WelcomeUpdateAgreements all equal WelcomeContent (1), and
		/// WelcomeUpdatePrivacy equals ManageSettingsWv (6).
		/// </summary>
		Json = WelcomeContent,
		AgreementContent = WelcomeContent,
		WelcomeUpdateAgreements = WelcomeContent,
		WelcomeUpdatePrivacy = ManageSettingsWv
    }
}
