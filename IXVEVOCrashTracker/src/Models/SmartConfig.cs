/*
 * Settings read from the "smartconfig" entry by SmartLyticsClient.Initialize; BaseUrl replaces the
 * default endpoint unless running locally, and AppId keys token signing.
 */
namespace IXVEVO.CrashTracker.Models
{
   
    public class SmartConfig
    {
        public bool Ready { get; set; }
        public string BaseUrl { get; set; }
        public string AppId { get; set; }        
        public bool Backup { get; set; }
        public string BackupBlobContainer { get; set; }
        public string BackupBlobConnection { get; set; }
    }
}
