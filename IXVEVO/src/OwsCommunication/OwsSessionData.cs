/*
 * Gathers a session's device, features, agreements, setup app and host, user, extra data and
 * events into one object. Its constructor gives every reference property except ucde, udl and
 * development a new object, collection or array, so those start non-null.
 */
using System.Collections.Generic;

using Newtonsoft.Json.Linq;

using IXVEVO.Ows;

namespace IXVEVO.OwsCommunication
{
    public class OwsSessionData
    {
        public OwsDevice device { get; set; }
        public bool deviceOnNetwork { get; set; }
        public bool oobe { get; set; }
        public OwsFeatures features { get; set; }
        public OwsUserAgreements agreements { get; set; }
        public OwsSetupApp setupApp { get; set; }
        public OwsSetupHost setupHost { get; set; }
        public OwsUser user { get; set; }
        public JObject ucde { get; set; }
        public JObject udl { get; set; }
        public Development development { get; set; }

        // complementary info
        // this is for non discovery related information: like events and extra data (supportService endpoints)

        // an event that might help with onboarding
        public OwsEvent[] events { get; set; } 
        
        // extra data
        public ExtraData nonData { get; set; }

        public OwsSessionData()
        {
            // Both flags start true rather than the bool default of false, so a session that never
            // sets them reports true for each.
            this.oobe = true;
            this.deviceOnNetwork = true;
            // The device's four supply lists start empty rather than null, so items can be added
            // to them directly.
            this.device = new OwsDevice
            {
                isSETUP = new List<bool>(),
                isTrial = new List<bool>(),
                supplyLevels = new List<int>(),
                supplyStates = new List<string>()
            };
            this.features = new OwsFeatures();
            this.agreements = new OwsUserAgreements();
            this.setupApp = new OwsSetupApp();
            this.setupApp.clientID = string.Empty;
            this.setupApp.supportedActions = new List<string>();
            this.setupHost = new OwsSetupHost();
            this.user = new OwsUser();
            this.nonData = new ExtraData();
            // An empty array rather than null, so a session with no events enumerates as zero
            // items.
            this.events = new OwsEvent[0];
        }
    }
}
