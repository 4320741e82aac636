/*
 * A thread-safe set of items kept in a linked list ordered newest time first, with a dictionary
 * from each item to its list node for quick lookups. A per-instance cleaner thread removes entries
 * from the tail once they are older than the duration or the list reaches the size limit, and it
 * disposes each removed item that is IDisposable. Public mutators and readers lock on the
 * instance, and the cleaner takes the same lock for each removal. The signal wakes the cleaner
 * when a new item arrives or the size limit is passed, and disposal stops the cleaner before
 * clearing and disposing the remaining items.
 */
using System;
using System.Threading;
using System.Collections.Generic;

namespace Ixrodor
{
	public static class CacheList
	{
		/// <summary>
		/// Checked by every instance's cleaner loop, so setting it ends all cleaners on their next
		/// pass.
		/// </summary>
		public static volatile bool Terminate;
	}

	public class CacheList<T> : DisposableImpl where T: IEquatable<T>
	{
		readonly Thread cleaner;
		readonly EventWaitHandle signal = Chronos.CreateAutoResetEvent(false);

		/// <summary>
		/// The cleaner leaves the list alone while its count is at or below this value. With the
		/// default of zero, every expired entry can be removed.
		/// </summary>
		readonly Int32 minsize;
		/// <summary>
		/// These defaults make a cache built with only a size limit or only a duration effectively
		/// unbounded in the other respect.
		/// </summary>
		readonly Int32 maxsize             = Int32.MaxValue;
		readonly TimeSpan duration         = TimeSpan.FromDays(365.0);
		readonly LinkedList<CacheEntry> list           = new LinkedList<CacheEntry>();
		readonly Dictionary<T, LinkedListNode<CacheEntry>> dict = new Dictionary<T, LinkedListNode<CacheEntry>>();

		/// <summary>
		/// Builds and names the cleaner thread without starting it. The public constructors set
		/// their limits first and then call Start.
		/// </summary>
		CacheList(String title)
		{
			cleaner  = Chronos.CreateThread(new ThreadStart(DoClean));
			cleaner.Name = "CACHE/" + GetHashCode().ToString("X8") + ":" + title;
		}

		public CacheList(int maxsize, String title): this(title)
		{
			this.maxsize = maxsize;
			cleaner.Start();
		}

		public CacheList(TimeSpan duration, String title): this(title)
		{
			this.duration = duration;
			cleaner.Start();
		}

		public CacheList(TimeSpan duration, int minSize, String title): this(title)
		{
			this.duration  = duration;
			this.minsize    = minSize;
			cleaner.Start();
		}

		public CacheList(TimeSpan duration, String title, IEqualityComparer<T> comparer): this(duration, title)
		{
			// The dictionary is readonly but can still be reassigned here, inside a constructor.
			this.dict = new Dictionary<T, LinkedListNode<CacheEntry>>(comparer);
		}

		protected override void DisposeImpl()
		{
			// The cleaner is joined first, so it is no longer walking the list when the entries
			// are cleared and disposed.
			this.cleaner.JoinSafely(this.signal, this);
			this.ClearWithoutLock();
		}

		void ClearWithoutLock()
		{
			foreach(var entry in this.list) {
				var disposable = entry.Value as IDisposable;
				if (disposable != null) disposable.Dispose();
			}
			this.list.Clear();
			this.dict.Clear();
		}

		void DoClean()
		{
			// As a background thread, the cleaner alone does not keep the process running.
			Thread.CurrentThread.IsBackground = true;
			while(!this.Disposed && !CacheList.Terminate) {
				var delay = TimeSpan.FromMinutes(5.0);
				while(this.list.Count > this.minsize) {
					IDisposable value;
					lock(this) {
						var now  = Chronos.UtcNow;
						var last = this.list.Last;
						// Clear or Remove may have emptied the list since the count was checked.
						if (last == null) break;
						// Eviction stops when the tail is still fresh and the count is below the
						// maximum, so at a count equal to maxsize the tail is still removed.
						// Example: with a duration of 10 minutes and a tail added 7 minutes ago,
						// the delay is 3 minutes, which is later capped to 1 minute.
						if (last.Value.Time + this.duration > now && this.list.Count < this.maxsize) {
							delay = (last.Value.Time + this.duration) - now;
							break;
						}
						this.dict.Remove(last.Value.Value);
						this.list.RemoveLast();
						value = last.Value.Value as IDisposable;
					}
					// Disposal happens outside the lock, so a slow Dispose does not hold up Add or
					// Search.
					if (value != null) value.Dispose();
				}

				// When the list is at or below minsize, the delay stays at 5 minutes and is cut to
				// 1 minute. The wait ends early when the signal is set.
				if (delay > TimeSpan.Zero) {
					if (delay > TimeSpan.FromMinutes(1.0)) delay = TimeSpan.FromMinutes(1.0);
					this.signal.WaitOne(delay);
				}
			}
		}

		public bool IsBackground {
			get { return this.cleaner.IsBackground; }
			set { this.cleaner.IsBackground = value; }
		}

		public Int32 Count { get { return this.list.Count; } }

		public void Clear() {
			lock(this) this.ClearWithoutLock();
		}

		/// <summary>
		/// A hit moves the entry to the head of the list without changing its stored time. The
		/// dictionary is pointed at the new node before the old node is unlinked.
		/// </summary>
		public bool Search(T value)
		{
			lock(this) {
				LinkedListNode<CacheEntry> node;
				if (this.dict.TryGetValue(value, out node)) {
					this.dict[value] = this.list.AddFirst(node.Value);
					this.list.Remove(node);
					return true;
				}
				return false;
			}
		}

		public bool Add(T value, DateTime time, bool refresh)
		{
			lock(this) {
				if (this.Disposed)
					return false;

				LinkedListNode<CacheEntry> node;
				bool found;
				// An existing entry is replaced only when refresh is true and the new time is
				// strictly newer. Otherwise the call returns false and leaves the entry as it was.
				if (found = this.dict.TryGetValue(value, out node)) {
					if (!refresh || node.Value.Time >= time)
						return false;
					this.list.Remove(node);
				}

				var entry = new CacheEntry(value, time);
				if (this.list.Count == 0)
					node = this.list.AddFirst(entry);
				else {
					node = this.list.First;
					// The scan stops at the first entry whose time is not newer than the new one,
					// which keeps the list newest-first and puts an equal time ahead of older
					// equals. Example: with stored times of 5 and 2, a new time of 3 goes between
					// them.
					do {
						if (node.Value.Time <= time) break;
						node = node.Next;
					} while (node != null);
					if (node != null)
						node = this.list.AddBefore(node, entry);
					else
						node = this.list.AddLast(entry);
				}

				this.dict[value] = node;
				// Only a new key or an overfull list wakes the cleaner from here, once the entry
				// is in the list, so the cleaner cannot wake to an empty list and sleep past it.
				if (!found || this.list.Count > this.maxsize)
					this.signal.Set();
				// The result is true only for a key that was not present. A refreshed entry
				// returns false.
				return !found;
			}
		}

		public bool Add(T value, DateTime time) { return this.Add(value, time, true); }

		public bool Add(T value, bool refresh) { return this.Add(value, Chronos.UtcNow, refresh); }

		public bool Add(T value) { return this.Add(value, true); }

		// キューから削除します。
		public void Remove(T value)
		{
			lock(this) {
				LinkedListNode<CacheEntry> node;
				// The removed item is not disposed.
				if (this.dict.TryGetValue(value, out node)) {
					this.dict.Remove(value);
					this.list.Remove(node);
				}
			}
		}

		// 条件に合った先頭要素を返してキューから削除します。
		public bool PopLatest(Predicate<T> pred, out T hit)
		{
			lock(this) {
				// The scan runs from the head, newest first. The matched item is unlinked without
				// being disposed.
				for(var node = this.list.First; node != null; node = node.Next) {
					if (pred(node.Value.Value)) {
						this.list.Remove(node);
						this.dict.Remove(node.Value.Value);
						hit = node.Value.Value;
						return true;
					}		
				}
			}
			hit = default(T);
			return false;
		}

		/// <summary>
		/// This throws KeyNotFoundException when the value is absent.
		/// </summary>
		public DateTime GetLastUpdatedTime(T value) { lock(this) return this.dict[value].Value.Time; }

		public T[] ToArray(int limit)
		{
			T[] result;
			lock(this) {
				// A negative limit gives an empty array. Otherwise the length is the smaller of
				// the limit and the count.
				result = new T[Math.Max(0, Math.Min(limit, this.list.Count))];
				int i = 0;
				var node = this.list.First;
				while(node != null && limit-- > 0) {
					result[i++] = node.Value.Value;
					node = node.Next;
				}
			}
			return result;
		}

		public T[] ToArray()
		{
			lock(this) {
				var result = new T[this.list.Count];
				int i = 0;
				var node = this.list.First;
				while(node != null) {
					result[i++] = node.Value.Value;
					node = node.Next;
				}
				return result;
			}
		}

		struct CacheEntry
		{
			public T Value;
			public DateTime Time;

			public CacheEntry(T value, DateTime time) {
				this.Value = value;
				this.Time = time;
			}
		}
	}
}
