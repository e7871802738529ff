using System;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.Jarvis.Logger;

namespace IXVEVO.Jarvis.SysUtils
{
    /// <summary>
    /// Runs work on the UI thread, the one whose synchronization context was current when Init
    /// was called, or on a pool thread. Before Init, or on the UI thread itself, the UI work runs
    /// at once. A failure of the work faults the returned task.
    /// </summary>
    public class AsyncUiContext
    {
        private SynchronizationContext _uiContext;
        private ILogHelper _logHelper;

        public static AsyncUiContext Default { get; } = new AsyncUiContext();

        public void Init(ILogHelper logHelper)
        {
            _logHelper = logHelper;
            _uiContext = SynchronizationContext.Current;
        }

        public Task ExecuteOnUiThread(Action action) => OnUi(() => { action(); return Task.FromResult(true); });

        public Task ExecuteOnUiThread(Func<Task> func) => OnUi(async () => { await func(); return true; });

        public Task<T> ExecuteOnUiThread<T>(Func<T> func) => OnUi(() => Task.FromResult(func()));

        public Task<T> ExecuteOnUiThread<T>(Func<Task<T>> func) => OnUi(func);

        public Task ExecuteOnNonUiThread(Action action) => Task.Run(action);

        public Task ExecuteOnNonUiThread(Func<Task> func) => Task.Run(func);

        public Task<T> ExecuteOnNonUiThread<T>(Func<T> func) => Task.Run(func);

        public Task<T> ExecuteOnNonUiThread<T>(Func<Task<T>> func) => Task.Run(func);

        private Task<T> OnUi<T>(Func<Task<T>> func)
        {
            var ui = _uiContext;
            if (ui == null || SynchronizationContext.Current == ui)
            {
                return Run(func);
            }
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            ui.Post(async _ =>
            {
                try
                {
                    done.SetResult(await Run(func));
                }
                catch (Exception ex)
                {
                    done.SetException(ex);
                }
            }, null);
            return done.Task;
        }

        private Task<T> Run<T>(Func<Task<T>> func)
        {
            try
            {
                return func();
            }
            catch (Exception ex)
            {
                _logHelper?.LogException("UI work failed", ex);
                return Task.FromException<T>(ex);
            }
        }
    }
}
