/*
 * Makes a CancellationToken awaitable, so that awaiting a token finishes only once it is
 * cancelled, and then always throws OperationCanceledException. GetAwaiter wraps the token. The
 * await reads IsCompleted; if the token is not yet cancelled, it hands the continuation to
 * OnCompleted, which registers it as a cancellation callback. GetResult runs on resume.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;

namespace IXVEVO.ExtensionViewModels.CommonUi
{
    public static class AsyncExtensions
    {
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static CancellationTokenAwaiter GetAwaiter(this CancellationToken ct)
        {
            return new CancellationTokenAwaiter { CancellationToken = ct };
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public struct CancellationTokenAwaiter : INotifyCompletion, ICriticalNotifyCompletion
        {
            internal CancellationToken CancellationToken;

            public CancellationTokenAwaiter(CancellationToken cancellationToken)
            {
                this.CancellationToken = cancellationToken;
            }

            public object GetResult()
            {
                // Cancellation is the only completion, so the awaited result is always this
                // exception.
                if (this.IsCompleted)
                {
                    throw new OperationCanceledException();
                }

                throw new InvalidOperationException("The cancellation token has not yet been cancelled.");
            }

            public bool IsCompleted
            {
                get { return this.CancellationToken.IsCancellationRequested; }
            }

            public void OnCompleted(Action continuation)
            {
                // A token that can never be cancelled never runs the continuation, so the await
                // never resumes.
                this.CancellationToken.Register(continuation);
            }

            public void UnsafeOnCompleted(Action continuation)
            {
                this.CancellationToken.Register(continuation);
            }
        }
    }
}
