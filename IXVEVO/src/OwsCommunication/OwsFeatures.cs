/*
 * Feature and agreement flag holders. Feature flags are nullable, so null, meaning not specified,
 * stays distinct from false; agreement flags are plain bool and default to false.
 */
namespace IXVEVO.OwsCommunication
{
  /// <summary>
  /// Features to be used mostly for individual requests in the future 
  /// </summary>
  public class OwsFeatures
  {
    public bool? productRegistration { get; set; }

    public bool? createUserAccount { get; set; }

    public bool? printerClaim { get; set; }

    public bool? inkSubscription { get; set; }

    public bool? ShowHPPlusConversion { get; set; }

    public bool? ShowHPPlusConversionDSP { get; set; }

    public bool? EnrollAndConnect { get; set; }

  }

  public class OwsUserFeatures
  {
    public bool? SmartTasks { get; set; }
    public bool? SoftFax { get; set; }
    public bool? PrintPhotos { get; set; }
    public bool? PrintDocuments { get; set; }
    public bool? PrinterScan { get; set; }
    public bool? Settings { get; set; }
    public bool? PrinterSetup { get; set; }
  }

  /// <summary>
  /// These classes carry no JsonProperty attributes, so Newtonsoft uses the property names as
  /// written, casing included.
  /// </summary>
  public class OwsAgreements
  {
    public bool deviceDataCollection { get; set; }
    public bool appDataCollection { get; set; }
    public bool webServices { get; set; }
  }

  public class OwsUserAgreements
  {
    public bool appDataCollection { get; set; }
  }
}
