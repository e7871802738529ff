/*
 * Describes the setup app to its host. The base class carries identity, version, locale, view size
 * and connectivity, and OwsSetupApp adds supported actions, a printer password flag and a raw
 * session context.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IXVEVO.OwsCommunication
{
  /// <summary>
  /// Payload for Host model
  /// </summary>
  public class OwsSetupAppBase : ISetupAppBase
   {
    /// <summary>
    /// Only clientID is dropped when null; the other base strings are written as null.
    /// </summary>
    [JsonProperty("clientID", NullValueHandling = NullValueHandling.Ignore)]
    public string clientID { get; set; }

    [JsonProperty("version")]
    public string version { get; set; }

    [JsonProperty("language")]
    public string language { get; set; }

    [JsonProperty("country")]
    public string country { get; set; }

    [JsonProperty("viewWidth")]
    public int viewWidth { get; set; }

    [JsonProperty("viewHeight")]
    public int viewHeight { get; set; }

    [JsonProperty("connectivityToDevice")]
    public string connectivityToDevice { get; set; }

    [JsonProperty("appInstanceID")]
    public string appInstanceID { get; set; }
  }

  public class OwsSetupApp : OwsSetupAppBase
  {
    [JsonProperty("supportedActions", NullValueHandling = NullValueHandling.Ignore)]
    public List<string> supportedActions { get; set; }

    /// <summary>
    /// As a bool this is always written, as false when unset, despite NullValueHandling.Ignore.
    /// </summary>
    [JsonProperty("hasPrinterPassword", NullValueHandling = NullValueHandling.Ignore)]
    public bool hasPrinterPassword { get; set; }

    [JsonProperty("onboardingDirectorSessionContext", NullValueHandling = NullValueHandling.Ignore)]
    public JObject onboardingDirectorSessionContext { get; set; }
  }
}
