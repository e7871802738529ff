/*
 * Fetches a user's entitlements as Services, with or without a passed HTTP provider, and exposes
 * the Mosaic Swagger client, a provider and a start time.
 */
using IXVEVO.Jarvis.Http;
using IXVEVO.Jarvis.SwaggerSvcs.Portal;
using IXVEVO.MosaicService;
using System.Threading.Tasks;


namespace IXVEVO.CoreVm
{
  public interface IEntitlements
  {
    Task<Services> GetEntitlements(IHttpProvider http, string userId = null);

    Task<Services> GetEntitlements(string userId = null);

    MosaicSwaggerClient SwaggerClient { get; }

    IHttpProvider HttpProvider { get; set; }

    long StartTime { get; set; }
  }
}
