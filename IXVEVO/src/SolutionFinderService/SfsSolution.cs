using System;
using Newtonsoft.Json.Linq;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.SysUtils;
using IXVEVO.SolutionFinderService.Abstractions;

namespace IXVEVO.SolutionFinderService
{
    /// <summary>
    /// Sfs solution top-level class used to integrate SFS support service
    /// </summary>
    public class SfsSolution : ISfsSolution
    {
        #region Constructor

        /// <summary>
        /// Constructor for SfsSolution
        /// </summary>
        /// <param name="title">Solution Title</param>
        /// <param name="description">Solution Description</param>
        /// <param name="uri">Solution URI</param>
        /// <param name="uriType">Solution URI type</param>
        /// <param name="solutionType">Solution type</param>
        /// <param name="languageCode">Language code</param>
        public SfsSolution(string title, string description, string uri, string uriType, string solutionType, string languageCode)
        {
            Title = title;
            Description = description;
            Uri = uri;
            UriType = uriType;
            SolutionType = solutionType;
            LanguageCode = languageCode;
        }

        /// <summary>
        /// Constructor for SfsSolution.
        /// This constructor expects sfsResponse to conform to the SFS solution response.
        /// </summary>
        /// <param name="sfsResponse">Solution response object</param>
        public SfsSolution(JObject sfsResponse)
        {
            // Missing keys yield null for Uri, UriType and LanguageCode; the language code is read
            // from the lowercase key "lc".
            SolutionType = (string)sfsResponse["SolutionType"];
            Uri = (string)sfsResponse["Uri"];
            UriType = (string)sfsResponse["UriType"];
            LanguageCode = (string)sfsResponse["lc"];

            // SolutionType must be present in the reply: if the key is missing or null, the cast
            // gives null and this call throws a NullReferenceException.
            if (SolutionType.Equals("SolutionFound"))
            {
                // Title and Description are read only for "SolutionFound" (ordinal, case-sensitive
                // match); any other result type leaves both empty, even if the reply carries them.
                Title = (string)sfsResponse["Title"];
                Description = (string)sfsResponse["Description"];
            }
            else
            {
                // Empty strings rather than null, so callers can read Title and Description
                // without a null check when no solution was found.
                Title = string.Empty;
                Description = string.Empty;
            }
        }

        #endregion

        /// <summary>Solution Title <see cref="ISfsSolution"/></summary>
        public string Title { get; set; }

        /// <summary>Solution Description <see cref="ISfsSolution"/></summary>
        public string Description { get; set; }

        /// <summary>Solution Uri <see cref="ISfsSolution"/></summary>
        public string Uri { get; set; }

        /// <summary>Solution Uri type <see cref="ISfsSolution"/></summary>
        public string UriType { get; set; }

        /// <summary>Solution Type <see cref="ISfsSolution"/></summary>
        public string SolutionType { get; set; }

        /// <summary>Language code <see cref="ISfsSolution"/></summary>
        public string LanguageCode { get; set; }

        /// <summary>
        /// Function to Launch the Solution
        /// </summary>
        /// <param name="launcher">Reference to Launcher interface</param>
        /// <param name="logHelper">A <see cref="ILogHelper"/> for logging</param>
        /// <returns>True for successfull operation, false otherwise.</returns>
        public bool LaunchSolution(IHPLauncher launcher, ILogHelper logHelper = null)
        {
            const string logSourceName = "/opt/local/agent/_work/21/s/gotham-ultron/SmartAppVm/platforms/shared/IXVEVO.SolutionFinderService.Portable/SfsSolution.cs";

            bool result = false;
            // Any exception from the launcher is logged and turned into a false result rather than
            // rethrown; a null launcher also ends here.
            try
            {
                // The lambda defers building the message until the log helper evaluates it;
                // without a log helper nothing is logged.
                logHelper?.LogInfo(LogLevel.Info, () => $"sfsUriString: {this.Uri}", false, logSourceName);
                launcher.Launch(this.Uri);
                result = true;
            }
            catch (Exception e)
            {
                logHelper?.LogException(e.Message, e, false, logSourceName);
            }

            return result;
        }
    }
}
