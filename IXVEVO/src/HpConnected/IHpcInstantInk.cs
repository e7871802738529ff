using System.Collections.Generic;
using System.Threading.Tasks;

namespace IXVEVO.HpConnected
{
    /// <summary>
    /// Instant Ink pages and dashboard for the signed-in user (see HpcInstantInk).
    /// </summary>
    public interface IHpcInstantInk
    {
        Task<string> GetInstantInkDashboard(KeyValuePair<string, string> auth);

        string GetLearnMoreUri(string baseInstantInkUri, bool isPrompt, bool triggeredByInstantInkTile = true);
    }
}
