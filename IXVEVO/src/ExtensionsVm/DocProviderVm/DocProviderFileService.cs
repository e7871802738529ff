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
        /// Writes each document into the folder that the token names (a folder picker's token is
        /// its path), under the document's file name, or its id when it has none.
        /// </summary>
        public async Task SendFilesToDestination(string folderToken, IEnumerable<IDoc> docs)
        {
            var folder = new HPFolder(folderToken);
            foreach (var doc in docs)
            {
                var file = await folder.CreateFileAsync(doc.FileName ?? doc.Id, JStorageCreationCollisionOption.ReplaceExisting);
                using (var source = await doc.GetStream())
                using (var target = await file.OpenAsync(JStorageFileAccess.Write))
                {
                    await source.CopyToAsync(target);
                }
            }
        }
    }
}
