/*
 * Holds the fixed strings used with the OWS service: relative route fragments, header and
 * media-type values, key names and a few PascalCase command names, plus a table that maps purpose
 * strings to DevicePurposeEnum values. Route fragments have no leading slash. Those ending in "/"
 * expect an id and a suffix to be appended, so "v9/installs/" + "abc" + OWS_ACTIONS_TIMEOUT_300
 * gives "v9/installs/abc/actions/next?timeout=300". Everything is a compile-time constant except
 * the dictionary, which is built once when the class is first used.
 */
using IXVEVO.Jarvis.Auth;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using System.Collections.Generic;


namespace IXVEVO.OwsCommunication.Abstractions
{
    public static class Conventions
    {
        // /v9/installs/onboarding/start
        public const string OWS_VERSIONNUMBER_SESSION = "v9/installs";

        // /v9/installs/{sessionId}/actions
        public const string OWS_VERSIONNUMBER_SESSIONID = "v9/installs/";

        // /v9/config
        public const string OWS_VERSIONNUMBER_CONFIG = "v9/config";

        // /v9/accountFeatures?defaultLanguage=en-us&defaultCountry=us
        public const string OWS_VERSIONNUMBER_ACCOUNTCHECK = "v9/accountFeatures";

        // /v9/ucdeUser
        public const string OWS_VERSIONNUMBER_USERSESSION = "v9/ucdeUser";

        // /v9/ucdeUser/{userSessionId}/authenticate
        public const string OWS_VERSIONNUMBER_USERSESSIONID = "v9/ucdeUser/";

        /// <summary>
        /// This is the authorization scheme name only; the encoded credentials are not part of this
        /// string.
        /// </summary>
        public const string AUTH_BASIC = "Basic";

        /// <summary>
        /// This is a full content-type value that includes the charset parameter, whereas
        /// DATA_TYPE_JSON below is the bare media type with no parameters.
        /// </summary>
        public const string CONTENT_PLAIN = "text/plain; charset=UTF-8";

        public const string DATA_TYPE_JSON = "application/json";

        public const string OWS_ACTIONS_TIMEOUT_300 = "/actions/next?timeout=300";

        public const string OWS_ACTIONS_TIMEOUT_180 = "/actions/next?timeout=180";

        /// <summary>
        /// This prefix carries no value, so the caller appends one: "/actions/next?timeout=" + 60
        /// gives "/actions/next?timeout=60". The two constants above fix the value at 300 and 180.
        /// </summary>
        public const string OWS_ACTIONS_TIMEOUT = "/actions/next?timeout=";

        /// <summary>
        /// Each OWS_KEY_ value is the exact key text, so changing its spelling or case changes the
        /// key that is written or matched.
        /// </summary>
        public const string OWS_KEY_URL = "url";

        public const string OWS_KEY_ID = "id";

        public const string OWS_KEY_OPTION = "option";

        public const string OWS_KEY_TIMEOUT = "timeout";

        public const string OWS_KEY_ON_CHANGE = "onChange";

        public const string OWS_KEY_DECLARE = "declare";

        public const string OWS_KEY_WAITFORCOMPLETION = "waitForCompletion";

        public const string OWS_KEY_USER_CONSENT = "userConsent";

        public const string OWS_KEY_DEVICE_PURPOSE = "devicePurpose";

        public const string OWS_KEY_NUMBER_EMPLOYEES_MIN = "numberOfEmployeesMin";

        public const string OWS_KEY_NUMBER_EMPLOYEES_MAX = "numberOfEmployeesMax";

        public const string OWS_KEY_WIDTH = "width";

        public const string OWS_KEY_HEIGHT = "height";

        public const string OWS_KEY_STAGE = "stage";

        public const string OWS_KEY_AC_LANDINGPAGE = "accountLandingPage";

        public const string OWS_KEY_SIGNUP = "signup";

        public const string OWS_KEY_CONTINUATION = "continuationUrl";

        public const string OWS_KEY_COMPLETIONCODE = "completionCode";

        public const string OWS_KEY_AUTHURL = "authUrl";

        public const string OWS_KEY_REDIRECTURL = "appRedirectUrl";

        public const string OWS_KEY_PROMPT = "prompt";

        /// <summary>
        /// Unlike the camelCase keys around it, this value uses an underscore.
        /// </summary>
        public const string OWS_KEY_HIDECREATE = "hide_create";

        public const string OWS_KEY_AUTHURLQUERYPARAMS = "authUrlQueryParams";

        public const string OWS_KEY_INCLUDE_COUNTRIES = "includeCountries";

        public const string OWS_KEY_INCLUDE_LANGUAGES = "includeLanguages";

        /// <summary>
        /// The value is "country", not "includeCountry" as the constant's name suggests; the
        /// language constant below likewise holds just "language".
        /// </summary>
        public const string OWS_KEY_INCLUDE_COUNTRY = "country";

        public const string OWS_KEY_INCLUDE_LANGUAGE = "language";

        public const string OWS_OOBE_COMPLETED = "completed";

        public const string OWS_KEY_USER_ONBOARDING_COMPLETED = "userOnboardingCompleted";

        public const string OWS_KEY_FORCE_TOKEN_EXCHANGE = "forceTokenExchange";

        public const string OWS_KEY_SHOW_PROGRESS = "showProgress";
        public const string OWS_KEY_DURATION = "duration";
        public const string OWS_KEY_ACTIVITIES = "activities";

        public const string OWS_PARAM_FWUPDATE_START = "fwUpdateStart";

        public const string OWS_KEY_METHOD = "method";

        public const string OWS_KEY_PATH = "path";

        public const string OWS_KEY_PAYLOAD = "payload";
        
        /// <summary>
        /// These three values are PascalCase names, not camelCase keys like those above.
        /// </summary>
        public const string NAVIGATEURI = "NavigateUri";
        public const string SHOWWEBFRAME = "ShowWebFrame";
        public const string STOPWEBFRAME = "StopWebFrame";


        // UI code currently uses below list to map user consent information
        // in onboarding_complete to 'devicePurpose'
        public static readonly Dictionary<string, DevicePurposeEnum> DevicePurposeStringToDevicePurposeEnumMap =
            new Dictionary<string, DevicePurposeEnum>
            {
                {
                    "business", DevicePurposeEnum.SOHO
                },
                {
                    "homeBusiness", DevicePurposeEnum.HOME_OFFICE
                },
                {
                    "homePersonal", DevicePurposeEnum.HOME
                },
                {
                    "homeTelecommuter", DevicePurposeEnum.REMOTEWORKER
                },
                {
                    "homeWorkUse", DevicePurposeEnum.SHOMEO
                },
                {
                    "undefined", DevicePurposeEnum.UNDEFINED
                }
            };
    }
}
