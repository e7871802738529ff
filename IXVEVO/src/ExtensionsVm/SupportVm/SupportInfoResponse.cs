/*
 * Holds a support-info reply as plain settable properties with no logic of its own: four link
 * maps, large and small image URIs, and product identifiers such as number, name, series, serial
 * number and detection method.
 */
using System.Collections.Generic;

namespace IXVEVO.ExtensionsVm.SupportVm
{
    public class SupportInfoResponse
    {
        /// <summary>
        /// Each link property is a string-to-string map, and nothing in this class fixes its keys;
        /// they depend on whatever fills the object.
        /// </summary>
        public IDictionary<string, string> FaqLink { get; set; }
        public IDictionary<string, string> ManualLink { get; set; }
        public IDictionary<string, string> SupportLink { get; set; }
        public IDictionary<string, string> SoftwareLink { get; set; }
        public string LgImgUri { get; set; }
        public string SmImgUri { get; set; }
        public string ProductNumberOid { get; set; }
        public string ProductLineCode { get; set; }
        public string Audience { get; set; }
        public string IdMethod { get; set; }
        public string ProductNumber { get; set; }
        public string ProductNameOid { get; set; }
        public string SupportNameOid { get; set; }
        public string ProductName { get; set; }
        public string ProductSeriesOid { get; set; }
        public string ProductBigSeriesOid { get; set; }
        public string SerialNumber { get; set; }
        public string Pid { get; set; }
        public string DetectMethod { get; set; }
    }
}
