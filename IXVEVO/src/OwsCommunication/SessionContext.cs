/*
 * Session context model. SessionContext holds identifiers plus nested objects for onboarding, app,
 * device, user, tenant, derived attributes and stepper state, each mapped by Newtonsoft to the
 * given JSON key. No property here ignores nulls, so unset members are written as null.
 */
using Newtonsoft.Json;

namespace IXVEVO.OwsCommunication {
  public class User {
    [JsonProperty("initialAuthenticationState")]
    public AuthenticationStateEnum initialAuthenticationState { get; set; }

    [JsonProperty("currentAuthenticationState")]
    public AuthenticationStateEnum currentAuthenticationState { get; set; }

    [JsonProperty("consents")]
    public Consent[] consents { get; set; }
  }

  public class Tenant {
    [JsonProperty("resourceId")]
    public string resourceId { get; set; }

    [JsonProperty("accountName")]
    public string accountName { get; set; }

    [JsonProperty("type")]
    public string type { get; set; }
  }

  /// <summary>
  /// pls has no JsonProperty attribute, so its key is "pls". Being dynamic, it accepts any JSON
  /// shape; Newtonsoft turns a JSON object into a JObject.
  /// </summary>
  public class DerivedAttributes {
    /// <summary>
    /// pls object associated with device.
    /// </summary>
    public dynamic pls { get; set; }
  }


  public class StepperState {
    [JsonProperty("stepId")]
    public StepperStateIdEnum stepId { get; set; }

    [JsonProperty("status")]
    public StatusEnum status { get; set; }

    /// <summary>
    /// An int, so a missing order deserializes as 0.
    /// </summary>
    [JsonProperty("order")]
    public int order { get; set; }
  }

  public class SessionContext {
    [JsonProperty("sessionId")]
    public string sessionId { get; set; }

    [JsonProperty("currentServiceId")]
    public string currentServiceId { get; set; }

    [JsonProperty("xCorrelationId")]
    public string xCorrelationId { get; set; }

    [JsonProperty("onboardingContext")]
    public OnboardingContext onboardingContext { get; set; }

    [JsonProperty("app")]
    public SessionContextAppAttributes app { get; set; }

    [JsonProperty("device")]
    public SessionContextDeviceAttributes device { get; set; }

    [JsonProperty("user")]
    public User user { get; set; }

    [JsonProperty("tenant")]
    public Tenant tenant { get; set; }

    [JsonProperty("derivedAttributes")]
    public DerivedAttributes derivedAttributes { get; set; }

    [JsonProperty("stepperState")]
    public StepperState[] stepperState { get; set; }
  }
}
