/*
 * Carries the command that launched a printer-control content page, together with its content type
 * and user type, and fills in a fixed type string and analytics path for four of the content
 * types. Every property has a private setter, and the shown code assigns them only in the
 * constructor.
 */
using IXVEVO.ExtensionViewModels.CommonUi;

namespace IXVEVO.ExtensionsVm.PrinterControlContentVm
{
    public class PrinterControlContentArgs
    {
        /// <summary>
        /// ContentTypeString and AnalyticsLabel are only set for the four listed content types.
        /// </summary>
        public PrinterControlContentArgs(IExtensionCommand launchFrom, ContentType contentType, UserType userType = UserType.Unknown)
        {
            // When the caller omits userType it stays UserType.Unknown.
            Command = launchFrom; ContentType = contentType; this.userType = userType;
            switch (contentType)
            {
                // Each analytics path is the type string with "/PrinterControlContent/" in front,
                // so WelcomeContent gives "/PrinterControlContent/WelcomeContent".
                case ContentType.WelcomeContent:
                    ContentTypeString = "WelcomeContent";
                    AnalyticsLabel = "/PrinterControlContent/WelcomeContent";
                    break;
                case ContentType.OptinSettings:
                    ContentTypeString = "OptinSettings";
                    AnalyticsLabel = "/PrinterControlContent/OptinSettings";
                    break;
                case ContentType.OobeAgreement:
                    ContentTypeString = "OobeAgreement";
                    AnalyticsLabel = "/PrinterControlContent/OobeAgreement";
                    break;
                case ContentType.PinToStart:
                    ContentTypeString = "PinToStart";
                    AnalyticsLabel = "/PrinterControlContent/PinToStart";
                    break;
                // DataTransmissionOptin, and any type not listed, leaves ContentTypeString and
                // AnalyticsLabel null, so callers must handle a null label.
                case ContentType.DataTransmissionOptin:
                    break;
            }
        }
        public IExtensionCommand Command { get; private set; }
        public ContentType ContentType { get; private set; }
        /// <summary>
        /// This property's name is lower-case, unlike the others.
        /// </summary>
        public UserType userType { get; private set; }
        public string ContentTypeString { get; private set; }
        public string AnalyticsLabel { get; private set; }
    }
}
