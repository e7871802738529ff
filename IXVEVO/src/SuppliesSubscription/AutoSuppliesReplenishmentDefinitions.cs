/*
 * Data shapes for the service-management reply that AutoReplenishmentService deserializes with
 * Json.NET, whose property names are matched to the JSON keys. Also a helper that reports the
 * current culture's two-letter language code.
 */
using System.Globalization;

namespace IXVEVO.SuppliesSubscription
{
    public class ServiceManagementInfo
    {
        public string loi { get; set; }
        public SupportInfo support { get; set; }
        public ServiceSettingsInfo serviceSettings { get; set; }
    }

    public class SupportInfo
    {
        public string longText { get; set; }
        public string shortText { get; set; }
        public string url { get; set; }
    }

    public class ServiceSettingsInfo
    {
        public string longText { get; set; }
        public string shortText { get; set; }
        public string image { get; set; }
        public string url { get; set; }
        public string copyright { get; set; }
    }

    public class SuppliesSubsciptionUtils
    {
        public static string GetAppLanguage()
        {
            // The culture is read on every call, so the result follows whatever
            // CultureInfo.CurrentCulture is at that moment.
            return CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
        }
    }
}
