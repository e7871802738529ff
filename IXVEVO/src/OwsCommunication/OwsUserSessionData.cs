/*
 * Holds a user-session variant of session data. Its constructor sets oobe true and creates
 * features, agreements, setup app, setup host, user and extra data. It leaves device,
 * deviceOnNetwork, ucde, udl and development null.
 */
using Newtonsoft.Json.Linq;

namespace IXVEVO.OwsCommunication
{
    public class OwsUserSessionData
    {
        public OwsDevice device { get; set; }
        /// <summary>
        /// Nullable, so an unset value stays null rather than reading as false.
        /// </summary>
        public bool? deviceOnNetwork { get; set; }
        public bool oobe { get; set; }
        public OwsUserFeatures features { get; set; }
        public OwsUserAgreements agreements { get; set; }
        public OwsSetupAppUserSession setupApp { get; set; }
        public OwsSetupHost setupHost { get; set; }
        public OwsUser user { get; set; }
        public JObject ucde { get; set; }
        public JObject udl { get; set; }
        public Development development { get; set; }
        public ExtraUserData nonData { get; set; }

        public OwsUserSessionData()
        {
            this.oobe = true;
            this.device = null;
            this.features = new OwsUserFeatures();
            this.agreements = new OwsUserAgreements();
            this.setupApp = new OwsSetupAppUserSession();
            this.setupHost = new OwsSetupHost(); 
            this.user = new OwsUser(); 
            this.nonData = new ExtraUserData();
        }
    }
}
