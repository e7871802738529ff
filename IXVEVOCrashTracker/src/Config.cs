/*
 * Holds settings as plain string properties; IsBusy and IsTest are strings too, so callers compare
 * text rather than read booleans.
 */
namespace IXVEVO.CrashTracker
{
    public class Config
    {        
        public string BaseURL { get; set; }
        public string SendTo { get; set; }
        public string IsBusy { get; set; }
        public string IsTest { get; set; }
        public string Cosmo { get; set; }
        public string CosmoKey { get; set; }
        public string PostKey { get; set; }
        public string BlobKey { get; set; }        
    }
}
