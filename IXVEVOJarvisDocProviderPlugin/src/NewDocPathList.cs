/*
 * Holds the payload listing file paths to add to the file-system result doc set.
 */
using System.Collections.Generic;

namespace IXVEVO.Jarvis.DocProvider.Plugin
{
    public class NewDocPathList
    {
        public IReadOnlyList<string> NewDocsPaths { get; set; }
    }
}
