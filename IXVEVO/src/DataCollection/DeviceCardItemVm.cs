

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
    Error,
    Normal = None,
    Reorder = Warning,
    Critical = Error
  }

  /// <summary>
  /// NoOrg is the first member and so the default when no organisation is set.
  /// </summary>
  public enum OrgType
  {
    NoOrg,
    Smb,
    Personal,
    Print
  }

}
