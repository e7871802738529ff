using IXVEVO.HpcAuth;
using IXVEVO.Jarvis.SwaggerSvcs.Portal;
using IXVEVO.Jarvis.Storage;
using IXVEVO.MosaicSwaggerService;
using IXVEVO.PaaSApi;
using IXVEVO.PaaSApi.PrintablesApi;
using Newtonsoft.Json;
using IXVEVO.Jarvis.SwaggerSvcs.HpCloudApi;
using IXVEVO.Jarvis.Storage.Definitions;
using IXVEVO.Jarvis.Logger;
using PortalApi = IXVEVO.Jarvis.SwaggerSvcs.PortalApi;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.ExtensionViewModels.CommonUi;


namespace IXVEVO.DataCollection
{
  // 34398 - PAAS
  public enum CardType
  {
    /// <summary>
    /// First member, so it is the default value of CardType.
    /// </summary>
    Unknown,        // not set
    AddPrinter,     // no printer presently setup
    Roam,           // customer has an IXVEVO+ account, but paas not mapped
    Paas,           // customer has an IXVEVO+ account and paas is mapped for this device
    Local,          // on device (phy)
    Remote          // a cloud printer
  }
}

namespace IXVEVO.CoreVm
{
  /// <summary>
  /// Selects which text of an IORef entry is wanted.
  /// </summary>
  public enum IORefStringEnum
  {
    Title,
    Subtitle,
    BodyText
  }


  /// <summary>
  /// Ordered from none to error, so the integer value grows with severity.
  /// </summary>
  public enum IORefSeverity
  {
    eSeverityNone,
    eSeverityInfo,
    eSeverityWarning,
    eSeverityError
  }

  public enum SupplyStatusOutlineEnum
  {
    None,
    Warning,
    Error
  }

  /// <summary>
  /// NoOrg is the first member and so the default when no organisation is set.
  /// </summary>
  public enum OrgType
  {
    NoOrg,
    Smb,
    Personal
  }

}
