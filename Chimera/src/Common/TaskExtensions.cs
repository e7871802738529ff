/*
 * Extension that lets a caller drop a task without awaiting it.
 */
using System.Threading.Tasks;

namespace Chimera.Common
{
    public static class TaskExtensions
    {
        public static void Forget(this Task task)
        {
            task.ConfigureAwait(false);
        }
    }
}
