using System;

namespace Chimera.Common
{
    /// <summary>
    /// Names a new scan file after the moment it is made, e.g. "scan_20240131_142501_123.jpg".
    /// </summary>
    public static class UniqueFileName
    {
        public static string Filename()
        {
            return string.Format("scan_{0:yyyyMMdd_HHmmss_fff}.jpg", DateTime.Now);
        }
    }
}
