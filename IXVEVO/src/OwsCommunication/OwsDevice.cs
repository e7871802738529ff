/*
 * Describes a device for the OWS exchange: country and language, CDM and LEDM readings held as raw
 * strings or JSON objects, subscription state and supply data. Newtonsoft maps each property to
 * its JSON key and leaves out reference properties that are null.
 */
using System.Collections.Generic;
using IXVEVO.Jarvis.DeviceSvcs.CdmBaseTypes;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IXVEVO.OwsCommunication
{
  /// <summary>
  ///   This class contains all the Device relevant info.
  ///   Includes the CDM Services Discovery for managing Cloud ID state.
  /// </summary>
  public class OwsDevice
  {
    /// <summary>
    /// With NullValueHandling.Ignore a null string is omitted rather than written as null, so
    /// readers must treat a missing key as unset.
    /// </summary>
    [JsonProperty("country", NullValueHandling = NullValueHandling.Ignore)]
    public string country { get; set; }

    [JsonProperty("language", NullValueHandling = NullValueHandling.Ignore)]
    public string language { get; set; }

    [JsonProperty("cdmClaimPostcard", NullValueHandling = NullValueHandling.Ignore)]
    public string cdmClaimPostcard { get; set; }
    
    /// <summary>
    /// ServicesDiscovery is a typed CDM model, unlike the JObject properties below, which hold
    /// device JSON with no fixed schema.
    /// </summary>
    [JsonProperty("cdmServicesDiscovery", NullValueHandling = NullValueHandling.Ignore)]
    public ServicesDiscovery cdmServicesDiscovery { get; set; }

    /// <summary>
    /// A JObject keeps the document as parsed, so nested fields pass through without needing
    /// matching C# types.
    /// </summary>
    [JsonProperty("cdmAvatarRegistration", NullValueHandling = NullValueHandling.Ignore)]
    public JObject cdmAvatarRegistration { get; set; }

    [JsonProperty("cdmPrinterFingerprintString", NullValueHandling = NullValueHandling.Ignore)]
    public string cdmPrinterFingerprintString { get; set; }

    [JsonProperty("cdmSystemIdentity", NullValueHandling = NullValueHandling.Ignore)]
    public JObject cdmSystemIdentity { get; set; }

    [JsonProperty("cdmSystemConstraints", NullValueHandling = NullValueHandling.Ignore)]
    public JObject cdmSystemConstraints { get; set; }

    [JsonProperty("cdmSetupStatus", NullValueHandling = NullValueHandling.Ignore)]
    public JObject cdmSetupStatus { get; set; }

    [JsonProperty("ledmDiscoveryTree", NullValueHandling = NullValueHandling.Ignore)]
    public string ledmDiscoveryTree { get; set; }

    [JsonProperty("productConfigDyn", NullValueHandling = NullValueHandling.Ignore)]
    public string productConfigDyn { get; set; }

    [JsonProperty("usageDataCollectionSetting", NullValueHandling = NullValueHandling.Ignore)]
    public string usageDataCollectionSetting { get; set; }

    [JsonProperty("oobeDeviceInfo", NullValueHandling = NullValueHandling.Ignore)]
    public string oobeDeviceInfo { get; set; }

    [JsonProperty("ePrintConfigDyn", NullValueHandling = NullValueHandling.Ignore)]
    public string ePrintConfigDyn { get; set; }

    [JsonProperty("firmwareUpdateDyn", NullValueHandling = NullValueHandling.Ignore)]
    public string firmwareUpdateDyn { get; set; }

    [JsonProperty("firmwareUpdateConfig", NullValueHandling = NullValueHandling.Ignore)]
    public string firmwareUpdateConfig { get; set; }

    [JsonProperty("productStatus", NullValueHandling = NullValueHandling.Ignore)]
    public string productStatus { get; set; } // LEDM/CDM product status combination

    [JsonProperty("oobeStatus", NullValueHandling = NullValueHandling.Ignore)]
    public string oobeStatus { get; set; } // LEDM/CDM OOBE status combination

    [JsonProperty("supportedCountries", NullValueHandling = NullValueHandling.Ignore)]
    public List<string> supportedCountries { get; set; } // supported Country list

    [JsonProperty("claimPostcard", NullValueHandling = NullValueHandling.Ignore)]
    public string claimPostcard { get; set; }

    [JsonProperty("inkSubscriptionStatus", NullValueHandling = NullValueHandling.Ignore)]
    public string inkSubscriptionStatus { get; set; }

    [JsonProperty("initialInkSubscriptionDeclaration",
      NullValueHandling = NullValueHandling.Ignore)]
    public string initialInkSubscriptionDeclaration { get; set; }

    [JsonProperty("inkSubscriptionDeclaration", NullValueHandling = NullValueHandling.Ignore)]
    public string inkSubscriptionDeclaration { get; set; }

    /// <summary>
    /// These lists are independent collections. Nothing here ties entries of isSETUP, isTrial,
    /// supplyLevels and supplyStates to one another or checks their lengths.
    /// </summary>
    [JsonProperty("isSETUP", NullValueHandling = NullValueHandling.Ignore)]
    public List<bool> isSETUP { get; set; }

    [JsonProperty("isTrial", NullValueHandling = NullValueHandling.Ignore)]
    public List<bool> isTrial { get; set; }

    [JsonProperty("supplyLevels", NullValueHandling = NullValueHandling.Ignore)]
    public List<int> supplyLevels { get; set; }

    [JsonProperty("supplyStates", NullValueHandling = NullValueHandling.Ignore)]
    public List<string> supplyStates { get; set; }

    /// <summary>
    /// An int is never null, so NullValueHandling.Ignore has no effect here. An unset value is
    /// written as 0, and a missing key deserializes to 0.
    /// </summary>
    [JsonProperty("unenrolledPages", NullValueHandling = NullValueHandling.Ignore)]
    public int unenrolledPages { get; set; }

  }
}
