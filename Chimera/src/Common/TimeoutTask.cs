using System;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.Jarvis.Logger;

namespace Chimera.Common
{
    /// <summary>
    /// Runs a task against a time limit: the task's result when it finishes in time, otherwise
    /// the fallback's value. A given token source is cancelled when the limit passes.
    /// </summary>
    public static class TimeoutTask<T>
    {
        public static async Task<T> Create(Func<Task<T>> work, int timeout, CancellationTokenSource cts, Func<T> onTimeout, string name)
        {
            var task = work();
            if (await Task.WhenAny(task, Task.Delay(timeout)) == task)
            {
                return await task;
            }

            Logging.Write("{0} timed out after {1} ms", name, timeout);
            cts?.Cancel();
            return onTimeout();
        }
    }
}
