// Stand-in for the phone's main thread: the dispatcher, its timers and the synchronization
// context that brings awaits back to it. Queued work runs only while Run is called.
using System.Collections.Concurrent;

namespace Phone;

class MainLoop : SynchronizationContext, IDispatcher, IDispatcherProvider
{
	static MainLoop current;
	readonly BlockingCollection<Action> queue = new();
	readonly List<LoopTimer> timers = new();
	readonly Thread thread = Thread.CurrentThread;

	public static MainLoop StartOnThisThread()
	{
		current?.timers.ToList().ForEach(timer => timer.Stop());
		current = new MainLoop();
		SetSynchronizationContext(current);
		DispatcherProvider.SetCurrent(current);
		return current;
	}

	public IDispatcher GetForCurrentThread() => current;

	public bool IsDispatchRequired => Thread.CurrentThread != thread;

	public bool Dispatch(Action action)
	{
		queue.Add(action);
		return true;
	}

	public bool DispatchDelayed(TimeSpan delay, Action action)
	{
		// After the delay the action is only queued and waits for a Run call, unlike MAUI's
		// dispatcher, whose main thread runs it once the delay has passed.
		Task.Delay(delay).ContinueWith(_ => Dispatch(action));
		return true;
	}

	public IDispatcherTimer CreateTimer() => new LoopTimer(this);

	public override void Post(SendOrPostCallback callback, object state) => Dispatch(() => callback(state));

	public override SynchronizationContext CreateCopy() => this;

	/// <summary>Runs queued work for the given time, then what is still ready.</summary>
	public void Run(TimeSpan time)
	{
		var end = DateTime.UtcNow + time;
		while (queue.TryTake(out var action, TimeSpan.FromTicks(Math.Max(0, (end - DateTime.UtcNow).Ticks))))
			action();
	}

	class LoopTimer(MainLoop loop) : IDispatcherTimer
	{
		Timer timer;

		public TimeSpan Interval { get; set; }
		public bool IsRepeating { get; set; } = true;
		public bool IsRunning => timer != null;
		public event EventHandler Tick;

		public void Start()
		{
			Stop();
			timer = new Timer(_ => loop.Dispatch(OnTick), null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
			lock (loop.timers)
				loop.timers.Add(this);
		}

		public void Stop()
		{
			timer?.Dispose();
			timer = null;
			lock (loop.timers)
				loop.timers.Remove(this);
		}

		void OnTick()
		{
			if (timer == null)
				return;
			if (!IsRepeating)
				Stop();
			Tick?.Invoke(this, EventArgs.Empty);
		}
	}
}
