// Stand-in for the phone's main thread (Android's main Looper): one thread with a message queue,
// installed as its SynchronizationContext so that `await` in the app comes back to it.
using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace StandIn
{
	public class MainThread : SynchronizationContext
	{
		private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
		private readonly Thread thread;
		private readonly Phone phone;
		private int pending;

		public MainThread(Phone phone)
		{
			this.phone = phone;
			thread = new Thread(Loop) { IsBackground = true, Name = "main" };
			thread.Start();
		}

		public bool IsCurrent => Thread.CurrentThread == thread;

		private void Loop()
		{
			Phone.Bind(phone);
			SetSynchronizationContext(this);
			foreach (var action in queue.GetConsumingEnumerable())
			{
				try { action(); }
				catch (Exception e) { phone.Crash(e); }
			}
		}

		public override void Post(SendOrPostCallback d, object state)
		{
			Post(() => d(state));
		}

		public void Post(Action action)
		{
			Interlocked.Increment(ref pending);
			try { queue.Add(() => { try { action(); } finally { Interlocked.Decrement(ref pending); } }); }
			catch (InvalidOperationException) { Interlocked.Decrement(ref pending); } // the phone was shut down
		}

		public override void Send(SendOrPostCallback d, object state)
		{
			Invoke(() => d(state));
		}

		/// <summary>Runs the action on the main thread and waits for it; its exception is rethrown here.</summary>
		public void Invoke(Action action)
		{
			if (IsCurrent) { action(); return; }
			if (queue.IsAddingCompleted) return;
			ExceptionDispatchInfo error = null;
			using (var done = new ManualResetEventSlim())
			{
				Post(() =>
				{
					try { action(); }
					catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
					finally { done.Set(); }
				});
				done.Wait();
			}
			error?.Throw();
		}

		/// <summary>Lets the queue run until nothing is left in it.</summary>
		public void Settle()
		{
			for (var i = 0; i < 100; i++)
			{
				Invoke(() => { });
				if (SpinWait.SpinUntil(() => Volatile.Read(ref pending) == 0, 20)) return;
			}
		}

		/// <summary>Ends the thread once what is queued has run.</summary>
		public void Stop()
		{
			queue.CompleteAdding();
			if (!IsCurrent) thread.Join(TimeSpan.FromSeconds(10));
		}
	}
}
