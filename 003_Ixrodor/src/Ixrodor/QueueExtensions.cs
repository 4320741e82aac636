/*
 * Drains a concurrent queue lazily, so each item is dequeued only when enumerated and stopping
 * early leaves the rest in the queue.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Ixrodor
{
	public static class QueueExtensions
	{
		public static IEnumerable<T> Flush<T>(this ConcurrentQueue<T> self)
		{
			T obj;
			while(self.TryDequeue(out obj))
				yield return obj;
		}
	}
}
