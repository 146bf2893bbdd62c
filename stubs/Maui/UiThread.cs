// Stands in for the phone's main (UI) thread and its looper: one thread that runs posted work in
// order, with a SynchronizationContext for awaits and MAUI's dispatcher on top of it.
using System.Collections.Concurrent;
using Microsoft.Maui.Dispatching;

namespace Stubs.Host
{
	public sealed class UiThread : SynchronizationContext, IDispatcher, IDispatcherProvider
	{
		readonly BlockingCollection<Action> queue = new();
		readonly Thread thread;

		public UiThread()
		{
			thread = new Thread(Loop) { IsBackground = true, Name = "UI" };
			thread.Start();
		}

		public bool IsCurrent => Thread.CurrentThread == thread;

		// Work waiting to run, and the one running.
		public int Pending => queue.Count + busy;
		volatile int busy;

		void Loop()
		{
			SetSynchronizationContext(this);
			foreach (var work in queue.GetConsumingEnumerable())
			{
				busy = 1;
				try
				{
					work();
				}
				catch (Exception ex)
				{
					AppHost.Say("! " + ex);
				}
				busy = 0;
			}
		}

		public void Post(Action work) => queue.Add(work);

		public override void Post(SendOrPostCallback d, object state) => Post(() => d(state));

		public override void Send(SendOrPostCallback d, object state) => Run(() => d(state));

		public T Run<T>(Func<T> work)
		{
			if (IsCurrent)
				return work();
			var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
			Post(() =>
			{
				try
				{
					done.SetResult(work());
				}
				catch (Exception ex)
				{
					done.SetException(ex);
				}
			});
			return done.Task.GetAwaiter().GetResult();
		}

		public void Run(Action work) => Run(() => { work(); return 0; });

		bool IDispatcher.IsDispatchRequired => !IsCurrent;

		bool IDispatcher.Dispatch(Action action)
		{
			Post(action);
			return true;
		}

		bool IDispatcher.DispatchDelayed(TimeSpan delay, Action action)
		{
			Task.Delay(delay).ContinueWith(_ => Post(action));
			return true;
		}

		IDispatcherTimer IDispatcher.CreateTimer() => new Timer(this);

		IDispatcher IDispatcherProvider.GetForCurrentThread() => this;

		sealed class Timer : IDispatcherTimer
		{
			readonly UiThread ui;
			System.Threading.Timer timer;

			public Timer(UiThread ui) => this.ui = ui;

			public TimeSpan Interval { get; set; }
			public bool IsRepeating { get; set; } = true;
			public bool IsRunning => timer != null;
			public event EventHandler Tick;

			public void Start()
			{
				Stop();
				timer = new System.Threading.Timer(_ => ui.Post(() =>
				{
					if (!IsRunning)
						return;
					if (!IsRepeating)
						Stop();
					Tick?.Invoke(this, EventArgs.Empty);
				}), null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
			}

			public void Stop()
			{
				timer?.Dispose();
				timer = null;
			}
		}
	}
}
