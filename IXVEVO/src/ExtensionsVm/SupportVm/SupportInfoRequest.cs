/*
 * Request payload carrying a language code, a country code and a list of product keys; the
 * constructor puts exactly one entry in that list, holding the given product number with
 * detectMethod set to "1".
 */
using System.Collections.Generic;

namespace IXVEVO.ExtensionsVm.SupportVm
{
    public class SupportInfoRequest
    {
        public string lc { get; set; }
        public string cc { get; set; }

        public IList<IDictionary<string, string>> pk { get; set; }
        
        public SupportInfoRequest(string lang, string countryCode, string productNumber)
        {
            this.pk = new List<IDictionary<string, string>>();
            this.lc = lang;
            this.cc = countryCode;
            
            var pair = new Dictionary<string, string>
            {
                { "productNumber", productNumber },
                { "detectMethod", "1" }
            };
            this.pk.Add(pair);
        }
    }
}
