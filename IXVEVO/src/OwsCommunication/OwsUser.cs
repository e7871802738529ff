using Newtonsoft.Json;

namespace IXVEVO.OwsCommunication
{
  /// <summary>
  /// Base holding only the authorization token. The derived type adds the ID token.
  /// </summary>
  public class OwsUserBase
  {
    [JsonProperty("authz_access_token")]
    public string authz_access_token { get; set; }
  }

  /// <summary>
  /// Payload for User context model.
  /// </summary>
  public class OwsUser : OwsUserBase
  {
    [JsonProperty("hpid_id_token")]
    public string hpid_id_token { get; set; }
  }
}
