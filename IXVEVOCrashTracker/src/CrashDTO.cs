/*
 * Carries crash details to the crash endpoint: the constructor fills them from an exception, and
 * SmartLyticsClient.PostCrashAsync later stamps SessionId before serializing.
 */
using System;

namespace IXVEVO.CrashTracker
{
    public class CrashDTO
    {
        public string App { get; set; }
        public string Platform { get; set; }
        public string Os { get; set; }
        public string Logfile { get; set; }
        public string Region { get; set; }
        public string Language { get; set; }
        public string Stack { get; set; }        
        public string Title { get; set; }
        public string Description { get; set; }
        public string Extras { get; set; }
        public string SessionId { get; set; }
        public string Printer { get; set; }
        /// <summary>
        /// Being private, the exception is left out of the payload by Newtonsoft.Json's default
        /// settings.
        /// </summary>
        Exception exc { get; set; }
        public CrashDTO()
        {

        }
        /// <summary>
        /// With a null exception, Stack and Description become "0" and Title "Unknow exception";
        /// otherwise Title is the full type name, such as System.InvalidOperationException.
        /// Language comes before region in this parameter list, unlike the property order.
        /// </summary>
        public CrashDTO(string app, string platform, string os, string language, 
            string region, string log, Exception ex)
        {
            App = app;
            Platform = platform;
            Os = os;
            Language = language;
            Logfile = log;
            Stack = ex?.StackTrace ?? "0";
            Title = ex != null && ex.GetType() != null ? ex.GetType().ToString() : "Unknow exception";
            Description = ex?.Message ?? "0"; 
            Region = region;
            exc = ex;
        }

        public override string ToString()
        {
            return Os + " " + App + " " + Title + " " + Description;
        }
    }
}
