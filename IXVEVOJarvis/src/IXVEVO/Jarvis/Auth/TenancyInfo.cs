namespace IXVEVO.Jarvis.Auth
{
    /// <summary>
    /// One organization (tenancy) of the signed-in user; a token is for one of them.
    /// </summary>
    public class TenancyInfo
    {
        /// <summary>The tenant id, which tokens carry as their tenant_id claim.</summary>
        public string OrgId { get; set; }

        public string OrgName { get; set; }

        /// <summary>"personal" for the user's own, else the kind of organization.</summary>
        public string OrgType { get; set; }

        public string FqOrgId { get; set; }
    }
}
