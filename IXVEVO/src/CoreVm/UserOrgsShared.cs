using IXVEVO.DataCollection;
using IXVEVO.Jarvis.Auth;
using IXVEVO.Jarvis.DevSettings;
using IXVEVO.Jarvis.Logger;

namespace IXVEVO.CoreVm
{
    /// <summary>
    /// The user's organisations, shared by the whole app once a logon service is known.
    /// </summary>
    public static class UserOrgs
    {
        public static IUserOrgs Instance { get; private set; }

        public static bool Initialized => Instance != null;

        /// <summary>
        /// True when the org the signed-in user works in is a small-business org.
        /// </summary>
        public static bool IsUserOrgSmb => Instance?.CurrentSelectedOrg?.TypeOfOrg == OrgType.Smb;

        public static void Initialize(ILogonService logonService, IDeveloperSettings devSettings, ILogHelper logger)
        {
            Instance = new UserOrgsInternal(logonService, devSettings, logger);
        }
    }
}
