using System.Collections.Generic;
using Newtonsoft.Json;
using IXVEVO.Jarvis.DeviceSvcs.CdmBaseTypes;

namespace IXVEVO.OwsCommunication
{
  /// <summary>
  /// This class can be used to send extra information after completion of an
  /// OwsAction.Json.
  /// </summary>
  public class ExtraData
  {
    /// <summary>
    /// Ignoring nulls has no effect on value types. This flag, the next one and statusCode are
    /// always written, as false or 0 when unset.
    /// </summary>
    [JsonProperty("isGen2orUcdePrinter", NullValueHandling = NullValueHandling.Ignore)]
    public bool isGen2orUcdePrinter { get; set; }

    [JsonProperty("isCdmCloudServicesSupported", NullValueHandling = NullValueHandling.Ignore)]
    public bool isCdmCloudServicesSupported { get; set; }

    [JsonProperty("liveUIversion", NullValueHandling = NullValueHandling.Ignore)]
    public string liveUIversion { get; set; }

    /// <summary>
    /// Do Not include strings default, last, and en-US
    /// </summary>
    [JsonProperty("supportedLanguages", NullValueHandling = NullValueHandling.Ignore)]
    public List<string> supportedLanguages { get; set; }

    [JsonProperty("cloudID", NullValueHandling = NullValueHandling.Ignore)]
    public string cloudID { get; set; }

    [JsonProperty("registrationState", NullValueHandling = NullValueHandling.Ignore)]
    public string registrationState { get; set; }
    
    [JsonProperty("autoFWUpdateCheck", NullValueHandling = NullValueHandling.Ignore)]
    public string autoFWUpdateCheck { get; set; }
    
    /// <summary>
    /// The payload is a string. The name suggests Base64 content, but nothing here checks it.
    /// </summary>
    [JsonProperty("base64Result", NullValueHandling = NullValueHandling.Ignore)]
    public string base64Result { get; set; }

    /// <summary>
    /// Carries JSON as an escaped string, not as a nested object.
    /// </summary>
    [JsonProperty("jsonResult", NullValueHandling = NullValueHandling.Ignore)]
    public string jsonResult { get; set; }

    [JsonProperty("registration", NullValueHandling = NullValueHandling.Ignore)]
    public CloudServices registration { get; set; }

    //as of now only used in updateAttention but could be used to get generic stats. not central to the design of the service
    [JsonProperty("statusCode", NullValueHandling = NullValueHandling.Ignore)]
    public int statusCode { get; set; }

    [JsonProperty("eventPayloads", NullValueHandling = NullValueHandling.Ignore)]
    public List<CompletionEvent> eventPayloads { get; set; }
  }

  /// <summary>
  /// This class can be used to send extra information after completion of an
  /// OwsAction.Json.
  /// </summary>
  public class ExtraUserData
  {
    // general usage and not central to the design of the service
    [JsonProperty("statusCode", NullValueHandling = NullValueHandling.Ignore)]
    public int statusCode { get; set; }
    
    [JsonProperty("base64Result", NullValueHandling = NullValueHandling.Ignore)]
    public string base64Result { get; set; }

    [JsonProperty("jsonResult", NullValueHandling = NullValueHandling.Ignore)]
    public string jsonResult { get; set; }
  }
}
