/*
 * Declares per-device helpers for uploading usage data: deciding whether an upload is due, reading
 * the last page count, sending key-value data to a named queue, recording the upload time, and
 * hashing a string.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Threading.Tasks;
using IXVEVO.Jarvis.Storage;
using System.Security.Cryptography;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.SysUtils;
using IXVEVO.Jarvis.Logger;

namespace IXVEVO.UsageTracking.Abstractions
{
    public interface IUsageTrackerHelper
    {
        Task<bool> IsTimeToUpload(string deviceId, bool isCdm = false);
        Task<string> GetLastPageCount(string deviceId);
        Task UploadUsageData(IDictionary<string, string> kvps, string queueName,string deviceId, string devicePageCount);
        string ComputeHash(string strMsg);
        /// <summary>
        /// Dispose is declared directly rather than through IDisposable, so a using statement
        /// cannot take an IUsageTrackerHelper reference.
        /// </summary>
        void Dispose();
        Task<bool> UpdateLastUploadTime(string deviceId);
    }
}
