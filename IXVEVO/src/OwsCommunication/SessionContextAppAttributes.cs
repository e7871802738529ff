/*
 * App-side session attributes: version, OS type and version, country or region code, locale and
 * container type, each under its JSON key, with nulls written out.
 */
using Newtonsoft.Json;

namespace IXVEVO.OwsCommunication
{
  public class SessionContextAppAttributes
  {
    [JsonProperty("appVersion")]
    public string appVersion { get; set; }

    [JsonProperty("osType")]
    public osTypeEnum osType { get; set; }


    [JsonProperty("osVersion")]
    public string osVersion { get; set; }

    [JsonProperty("countryRegionIso")]
    public string countryRegionIso { get; set; }

    [JsonProperty("locale")]
    public string locale { get; set; }

    [JsonProperty("container")]
    public containerTypeEnum container { get; set; }
  }
}
