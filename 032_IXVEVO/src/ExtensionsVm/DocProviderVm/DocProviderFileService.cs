using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using IXVEVO.Jarvis.DocProvider;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.Logger;

namespace IXVEVO.ExtensionsVm.DocProviderVm
{
    public class DocProviderFileService : IDocProviderFileService
    {
        /// <summary>
        /// The body is empty, so the returned task completes at once and no document is sent
        /// anywhere.
        /// </summary>
        public async Task SendFilesToDestination(string folderToken, IEnumerable<IDoc> docs)
        {
        }
    }
}
