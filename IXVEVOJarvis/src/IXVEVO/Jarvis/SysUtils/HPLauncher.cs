using System;
using System.Diagnostics;

namespace IXVEVO.Jarvis.SysUtils
{
    public interface IHPLauncher
    {
        bool Launch(string uri);

        bool Launch(Uri uri);
    }

    /// <summary>
    /// Opens an address or a file with the system's opener.
    /// </summary>
    public class HPLauncher : IHPLauncher
    {
        public bool Launch(Uri uri) => uri != null && Launch(uri.IsFile ? uri.LocalPath : uri.AbsoluteUri);

        /// <summary>
        /// False when there is nothing to open or the opener could not be started.
        /// </summary>
        public bool Launch(string uri)
        {
            if (string.IsNullOrWhiteSpace(uri))
            {
                return false;
            }
            try
            {
                using (Process.Start(new ProcessStartInfo(uri) { UseShellExecute = true }))
                {
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
