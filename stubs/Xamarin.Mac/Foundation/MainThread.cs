// Stands in for Xamarin.Mac: the main thread's run loop. NSApplication.Main runs the queue on the
// thread that called it until Terminate; before that (or with no loop), calls run at once under
// one lock, so that main-thread work never runs at the same time on two threads.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Foundation
{
	static class MainThread
	{
		static readonly BlockingCollection<Action> queue = new BlockingCollection<Action> ();
		static readonly object gate = new object ();
		static Thread loopThread;
		static volatile bool stop;

		public static bool IsLoop => loopThread != null && Thread.CurrentThread == loopThread;

		public static bool IsMain => loopThread != null ? Thread.CurrentThread == loopThread : Monitor.IsEntered (gate);

		public static void Invoke (Action action)
		{
			if (loopThread == null) {
				lock (gate)
					action ();
				return;
			}
			if (IsMain) {
				action ();
				return;
			}
			using (var done = new ManualResetEventSlim ()) {
				Exception error = null;
				queue.Add (() => {
					try { action (); } catch (Exception e) { error = e; } finally { done.Set (); }
				});
				done.Wait ();
				if (error != null)
					System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture (error).Throw ();
			}
		}

		public static void BeginInvoke (Action action)
		{
			if (loopThread == null) {
				ThreadPool.QueueUserWorkItem (_ => { lock (gate) action (); });
				return;
			}
			queue.Add (action);
		}

		/// <summary>Runs queued work on the calling thread until Stop.</summary>
		public static void Run ()
		{
			loopThread = Thread.CurrentThread;
			stop = false;
			var context = new MainSynchronizationContext ();
			SynchronizationContext.SetSynchronizationContext (context);
			while (!stop) {
				if (queue.TryTake (out var action, 100)) {
					try {
						action ();
					} catch (Exception e) {
						Console.Error.WriteLine (e);
					}
				}
			}
			context.Ended = true;
			loopThread = null;
		}

		/// <summary>Ends the running loop after the work item in hand; with no loop running it does
		/// nothing, so that it cannot end the next run.</summary>
		public static void Stop ()
		{
			if (loopThread != null)
				stop = true;
		}

		/// <summary>Puts work at the head of the queue, to run first when the loop starts.</summary>
		public static void BeginInvokeFirst (Action action) => queue.Add (action);

		/// <summary>Runs queued work on the main thread, inside the current item, until done
		/// answers true (a modal session).</summary>
		public static void RunNested (Func<bool> done)
		{
			if (loopThread == null || !IsMain)
				throw new InvalidOperationException ("A modal session needs the running main loop.");
			while (!done () && !stop) {
				if (queue.TryTake (out var action, 100)) {
					try {
						action ();
					} catch (Exception e) {
						Console.Error.WriteLine (e);
					}
				}
			}
		}

		/// <summary>The main thread of one run: once its loop has ended, as the program's process
		/// would have, what is posted to it (an await's continuation) is not run in a later run.</summary>
		sealed class MainSynchronizationContext : SynchronizationContext
		{
			public volatile bool Ended;

			public override void Post (SendOrPostCallback d, object state)
			{
				if (!Ended)
					BeginInvoke (() => d (state));
			}

			public override void Send (SendOrPostCallback d, object state) => Invoke (() => d (state));
			public override SynchronizationContext CreateCopy () => this;
		}
	}

	/// <summary>The calling thread's run loop: on the running main loop, queued work runs until the
	/// date; elsewhere the thread waits until then.</summary>
	public class NSRunLoop : NSObject
	{
		public static NSRunLoop Current { get; } = new NSRunLoop ();

		public void RunUntil (NSDate date)
		{
			var until = (DateTime) date;
			if (MainThread.IsLoop)
				MainThread.RunNested (() => DateTime.UtcNow >= until);
			else if (until - DateTime.UtcNow is var wait && wait > TimeSpan.Zero)
				Thread.Sleep (wait);
		}
	}
}
