using System.Threading;

namespace IXVEVO.OwsCommunication.SyncLoop
{
	/// <summary>
	/// The one coordinator of the cloud sync loop. Stop cancels the work running under the current
	/// token; the next loop gets a fresh one.
	/// </summary>
	public class SyncLoopCoordinator
	{
		private static readonly SyncLoopCoordinator _instance = new SyncLoopCoordinator();
		private CancellationTokenSource _cancellation = new CancellationTokenSource();

		public static SyncLoopCoordinator GetInstance()
		{
			return _instance;
		}

		public void Stop()
		{
			var cancellation = Interlocked.Exchange(ref _cancellation, new CancellationTokenSource());
			cancellation.Cancel();
			cancellation.Dispose();
		}
	}
}
