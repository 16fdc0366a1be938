// Stand-in for Xamarin.Mac's CoreFoundation.DispatchQueue: the main queue is one thread that runs blocks one at a time, in order.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace CoreFoundation
{
	public sealed class DispatchQueue
	{
		public static DispatchQueue MainQueue { get; } = new DispatchQueue();

		readonly BlockingCollection<Action> blocks = new BlockingCollection<Action>();
		int pending;

		DispatchQueue()
		{
			new Thread(Run) { IsBackground = true, Name = "main queue" }.Start();
		}

		public void DispatchAsync(Action action)
		{
			Interlocked.Increment(ref pending);
			blocks.Add(action);
		}

		internal void WaitUntilEmpty()
		{
			while (Volatile.Read(ref pending) > 0) {
				Thread.Sleep(20);
			}
		}

		void Run()
		{
			foreach (var action in blocks.GetConsumingEnumerable()) {
				try {
					action();
				} catch (Exception e) {
					Console.Error.WriteLine(e);
				} finally {
					Interlocked.Decrement(ref pending);
				}
			}
		}
	}
}
