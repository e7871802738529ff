using IXVEVO.Jarvis.Http;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace IXVEVO.CoreVm
{
  /// <summary>
  /// One organisation the user belongs to.
  /// </summary>
  public interface IUserOrg
  {
    string OrgName { get; set; }

    string OrgTypeName { get; set; }

    string OrgId { get; set; }

    string FqOrgId { get; set; }

    bool IsSelected { get; set; }

    string DisplayName { get; set; }

    // NOTE: Could determine org type
    // by checking for the "FqOrgId" to start with
    // "urn:x-org:" instead of a separate member.
    OrgType TypeOfOrg { get; set; }
  }

  /// <summary>
  /// The user's organisations and switching between them.
  /// </summary>
  public interface IUserOrgs
  {
    UserOrg CurrentSelectedOrg { get; }

    List<UserOrg> UserOrgsList { get; set; }

    /// <summary>
    /// The list arrives through the getOrgs callback; the int result is returned alongside it.
    /// </summary>
    Task<int> GetOrgsForUser(string personalAccName, Action<List<UserOrg>> getOrgs);

    /// <summary>
    /// The status code and whether the organisation was removed come back through the callbacks;
    /// the bool is the overall result.
    /// </summary>
    Task<bool> SwitchOrgs(UserOrg newOrg, Action<int> setStatusCode, Action<bool> setOrgRemoved);
  }
}
