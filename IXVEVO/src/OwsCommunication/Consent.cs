using Newtonsoft.Json;

namespace IXVEVO.OwsCommunication
{
  /// <summary>
  /// State is free text and is not validated against the listed values.
  /// </summary>
  public class Consent
  {
    [JsonProperty("purposeId")]
    public string purposeId { get; set; }

    /// <summary>
    /// ACCEPTED, DENIED, PENDING, UNAVAILABLE, UNKNOWN
    /// </summary>
    [JsonProperty("state")]
    public string state { get; set; }
  }

}
