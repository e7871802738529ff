// Stands in for Xamarin.Mac (Foundation.NSOperation): an operation that a queue starts.
using System;
using System.Threading.Tasks;

namespace Foundation
{
	public class NSOperation : NSObject
	{
		public NSOperation () { }
		protected NSOperation (NSObjectFlag t) : base (t) { }
		protected internal NSOperation (IntPtr handle) : base (handle) { }

		public virtual void Main () { }

		public virtual void Start ()
		{
			// A cancelled operation returns here without being marked finished, unlike Foundation,
			// which marks it finished.
			if (IsCancelled)
				return;
			IsExecuting = true;
			try {
				Main ();
			} finally {
				IsExecuting = false;
				IsFinished = true;
				CompletionBlock?.Invoke ();
			}
		}

		public virtual void Cancel () => IsCancelled = true;

		public virtual bool IsCancelled { get; private set; }
		public virtual bool IsExecuting { get; private set; }
		public virtual bool IsFinished { get; private set; }
		public virtual Action CompletionBlock { get; set; }
	}

	public class NSOperationQueue : NSObject
	{
		public static NSOperationQueue MainQueue { get; } = new NSOperationQueue ();
		public static NSOperationQueue CurrentQueue => MainQueue;

		public void AddOperation (NSOperation op)
		{
			if (this == MainQueue)
				MainThread.BeginInvoke (op.Start);
			else
				Task.Run (op.Start);
		}

		public void AddOperation (Action operation)
		{
			if (this == MainQueue)
				MainThread.BeginInvoke (operation);
			else
				Task.Run (operation);
		}
	}
}
