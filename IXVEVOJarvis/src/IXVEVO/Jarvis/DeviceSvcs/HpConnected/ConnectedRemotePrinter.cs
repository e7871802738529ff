using System;
using IXVEVO.Jarvis.SwaggerSvcs.Portal;

namespace IXVEVO.Jarvis.DeviceSvcs.HpConnected
{
    /// <summary>
    /// What the user is to a cloud printer, as the portal names it in the printer's roles.
    /// </summary>
    public enum AuthorizedRoles
    {
        Unknown,
        Owner,
        Shared,
        Manages,
        Owns
    }

    /// <summary>
    /// A printer that the user may print to through the cloud: the portal's record of it, with its
    /// state, settings and status as read later, and the links that lead to them.
    /// </summary>
    public class ConnectedRemotePrinter : AuthorizedPrinter
    {
        public ConnectedRemotePrinter(AuthorizedPrinter printer)
        {
            if (printer != null)
            {
                Roles = printer.Roles;
                Ownership = printer.Ownership;
                Printer_info = printer.Printer_info;
                Device_status = printer.Device_status;
                Pls = printer.Pls;
                supportsSmartSecurity = printer.supportsSmartSecurity;
                deviceSecurityAssessmentResult = printer.deviceSecurityAssessmentResult;
                Awareness = printer.Awareness;
            }
        }

        public ClaimedPrinterState claimedPrinterState { get; set; }

        public ClaimedPrinterSettings claimedPrinterSettings { get; set; }

        public ClaimedPrinterDetailedStatus claimedPrinterDetailedStatus { get; set; }

        public string LinkSerialNumber { get; set; }

        public string LinkPrinterInfoFromState { get; set; }

        public string LinkPrinterStatusFromState { get; set; }

        public string LinkPrinterSettings { get; set; }

        public string LinkPrinterStatusFromInfo { get; set; }

        public string LinkDetailedStatusFromStatus { get; set; }

        public string LinkIppEndpoint { get; set; }

        /// <summary>
        /// The first of the printer's roles that is known, Unknown when none is.
        /// </summary>
        public AuthorizedRoles GetRole()
        {
            if (Roles != null)
            {
                foreach (var role in Roles)
                {
                    if (Enum.TryParse(role, true, out AuthorizedRoles known) && known != AuthorizedRoles.Unknown)
                    {
                        return known;
                    }
                }
            }
            return AuthorizedRoles.Unknown;
        }
    }

    /// <summary>
    /// How many enabled cloud printers the user owns and shares, and whether an owned one still
    /// needs its connectivity optimized.
    /// </summary>
    public class PRINT_ANYWHERE_PROFILE
    {
        public PRINT_ANYWHERE_PROFILE(int ownedCount, int sharedCount, bool optimizationRequired)
        {
            OwnedCount = ownedCount;
            SharedCount = sharedCount;
            OptimizationRequired = optimizationRequired;
        }

        public int OwnedCount { get; set; }

        public int SharedCount { get; set; }

        public bool OptimizationRequired { get; set; }
    }
}
