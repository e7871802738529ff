using Newtonsoft.Json;

namespace IXVEVO.OwsCommunication
{
  /// <summary>
  /// Payload for Host model.
  /// </summary>
  public class OwsSetupHost
  {
    [JsonProperty("osType")]
    public string osType { get; set; }

    [JsonProperty("osVersion")]
    public string osVersion { get; set; }
  }
}
