/*
 * xUnit tests of the core helpers: Base32 hex encoding, CacheList with eviction by age and by size
 * on its cleaner thread, XML round trips of SerializableDictionary, the invariant date formats and
 * the atomic time values, and a set of small stream, collection, string and disposal helpers.
 * Assertions on state that the cleaner thread changes go through WaitFor rather than a fixed
 * sleep, so a slow machine only makes them wait longer.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using Ixrodor;
using Xunit;

namespace IxrodorTests
{
	public class CoreTests
	{
		[Fact]
		public void Base32RoundTripsAndRejectsInvalidCharacters()
		{
			var data = new byte[] { 0x00, 0x01, 0x7f, 0x80, 0xfe, 0xff, 0x42 };
			var text = Base32.ToBase32HexString(data);
			// Digits 0-9 then A-V are the 32 symbols checked for, so the W in "CW" is outside the
			// alphabet and decoding must throw; one byte 0x66 gives two digits, and "63" pins the
			// bit order the encoder uses.
			Assert.Matches("^[0-9A-V]+$", text);
			Assert.Equal(data, Base32.FromBase32HexString(text));
			Assert.Equal("63", Base32.ToBase32HexString(new byte[] { 0x66 }));
			Assert.Throws<FormatException>(() => Base32.FromBase32HexString("CW"));
		}

		/// <summary>
		/// Polls up to 100 times at 50 ms, about 5 seconds, then asks once more so the answer
		/// reflects the latest state even after the last sleep.
		/// </summary>
		static bool WaitFor(Func<bool> cond)
		{
			for (int i = 0; i < 100 && !cond(); i++) Thread.Sleep(50);
			return cond();
		}

		[Fact]
		public void CacheListEvictsByAgeOnItsCleanerThread()
		{
			using (var cache = new CacheList<string>(TimeSpan.FromMilliseconds(200), "age")) {
				// A second Add of an equal item returns false, so duplicates are not stored twice.
				Assert.True(cache.Add("old"));
				Assert.False(cache.Add("old"));
				Assert.True(cache.Search("old"));
				Assert.True(WaitFor(() => cache.Count == 0));
				Assert.False(cache.Search("old"));
			}
		}

		[Fact]
		public void CacheListKeepsNewestFirstAndEvictsBySize()
		{
			var t = DateTime.UtcNow;
			using (var cache = new CacheList<string>(TimeSpan.FromHours(1), "order")) {
				// Timestamps are given out of order, yet ToArray returns newest first: a (-1 s), b
				// (-2 s), c (-3 s); ToArray(2) keeps the first two and a negative count gives an
				// empty array.
				cache.Add("b", DateTime.UtcNow.AddSeconds(-2));
				cache.Add("a", DateTime.UtcNow.AddSeconds(-1));
				cache.Add("c", DateTime.UtcNow.AddSeconds(-3));
				Assert.Equal(new[] { "a", "b", "c" }, cache.ToArray());
				Assert.Equal(new[] { "a", "b" }, cache.ToArray(2));
				Assert.Empty(cache.ToArray(-1));
				string hit;
				// PopLatest takes the newest item that passes the filter and removes it, which is
				// why only c is left once a is removed.
				Assert.True(cache.PopLatest(s => s != "a", out hit));
				Assert.Equal("b", hit);
				Assert.False(cache.PopLatest(s => s == "z", out hit));
				cache.Remove("a");
				Assert.Equal(new[] { "c" }, cache.ToArray());
				for (int i = 0; i < 20000; i++) { cache.Add("n"); cache.Clear(); }
				// An item stamped two hours old is still accepted by Add and then dropped by the
				// cleaner, since it is past the one-hour age.
				Assert.True(cache.Add("d", DateTime.UtcNow.AddHours(-2)));
				Assert.True(WaitFor(() => cache.Count == 0));
			}
			// With the int argument 3, three adds settle at two items, the oldest, x, evicted and
			// the rest still newest first.
			using (var cache = new CacheList<string>(3, "size")) {
				cache.Add("x", t);
				cache.Add("y", t.AddMinutes(1));
				cache.Add("z", t.AddMinutes(2));
				Assert.True(WaitFor(() => cache.Count == 2));
				Assert.Equal(new[] { "z", "y" }, cache.ToArray());
			}
		}

		[Fact]
		public void SerializableDictionaryRoundTripsThroughXml()
		{
			var dict = new SerializableDictionary<string, int> { { "one", 1 }, { "two", 2 } };
			var serializer = new XmlSerializer(typeof(SerializableDictionary<string, int>));
			var writer = new StringWriter();
			serializer.Serialize(writer, dict);
			var back = (SerializableDictionary<string, int>)serializer.Deserialize(new StringReader(writer.ToString()));
			// Both sides are sorted by key because dictionary enumeration order need not survive
			// the round trip.
			Assert.Equal(dict.OrderBy(p => p.Key), back.OrderBy(p => p.Key));
		}

		[Fact]
		public void DatesUseTheInvariantFormats()
		{
			var dt = new DateTime(2024, 3, 5, 7, 8, 9, 120);
			// 120 ms is written as two fractional digits, ".12", and the parser accepts only this
			// slash layout, so dashes throw.
			Assert.Equal("2024/03/05 07:08:09.12", Utility.Serialize(dt));
			Assert.Equal(dt, Utility.GetDateTime("2024/03/05 07:08:09.12"));
			Assert.Throws<FormatException>(() => Utility.GetDateTime("2024-03-05 07:08:09"));
			Assert.Equal(dt.Date, InvariantDateTime.ParseExact("05.03.2024", "dd.MM.yyyy"));
			Assert.Null(InvariantDateTime.TryParseExact("x", "dd.MM.yyyy"));
			Assert.Null(((DateTime?)null).ToInvariantString("yyyy"));

			AtomicDateTime at = dt;
			AtomicTimeSpan span = TimeSpan.FromHours(1);
			Assert.Equal(dt.AddHours(-1), at - span);
			var holder = new Holder { Time = dt, Span = TimeSpan.FromHours(1) };
			// The setter rewrites the same values without pause while the reader subtracts 100000
			// times; any read that mixed parts of two writes would break the equality, and
			// Wait(10000) bounds the test if reads stall.
			var setter = new Thread(() => { while (!holder.Stop) { holder.Time.Set(dt); holder.Span.Set(TimeSpan.FromHours(1)); } }) { IsBackground = true };
			setter.Start();
			var reads = System.Threading.Tasks.Task.Run(() => { for (int i = 0; i < 100000; i++) Assert.Equal(dt.AddHours(-1), holder.Time - holder.Span); });
			Assert.True(reads.Wait(10000));
			holder.Stop = true;
			setter.Join();
			Assert.Equal(TimeSpan.FromSeconds(3), TimeSpan.FromSeconds(1.5).Multiply(2));
			Assert.Equal(TimeSpan.FromSeconds(0.5), TimeSpan.FromSeconds(1).Divide(2));
			Assert.Equal(TimeSpan.FromSeconds(4), TimeSpan.FromSeconds(-4).Abs());
		}

		/// <summary>
		/// Stop is volatile so the setter loop sees the flag set by the test thread and ends before
		/// Join.
		/// </summary>
		sealed class Holder { public AtomicDateTime Time; public AtomicTimeSpan Span; public volatile bool Stop; }

		sealed class Disposable : DisposableImpl
		{
			public int Count;
			/// <summary>
			/// Throwing on each call lets the test see that Dispose lets no exception out and runs
			/// this body once.
			/// </summary>
			protected override void DisposeImpl() { Count++; throw new InvalidOperationException(); }
		}

		sealed class Notifier : NotifyPropertyChangedImpl
		{
			public void Fire(string name) { FirePropertyChanged(name); }
		}

		[Fact]
		public void HelpersBehaveAsDocumented()
		{
			var notifier = new Notifier();
			// Firing with no subscriber must not throw.
			notifier.Fire("none");
			string changed = null;
			notifier.PropertyChanged += (s, e) => changed = e.PropertyName;
			notifier.Fire("Value");
			Assert.Equal("Value", changed);

			var stream = new MemoryStream(Enumerable.Range(0, 5000).Select(i => (byte)i).ToArray());
			Assert.Equal(new byte[] { 0, 1, 2 }, stream.ReadBytes(3));
			Assert.Equal(4997, stream.ReadToEnd().Length);
			// Asking for more bytes than remain still gives an array of the requested length,
			// zero-filled past the end of the stream.
			Assert.Equal(new byte[] { 9, 0 }, new MemoryStream(new byte[] { 9 }).ReadBytes(2));
			Assert.Throws<ArgumentOutOfRangeException>(() => stream.ReadBytes(-1));

			// Two nulls compare equal; null against an array does not.
			Assert.True(Utility.AreEqual((string[])null, null));
			Assert.False(Utility.AreEqual(new[] { "a" }, null));
			Assert.False(Utility.AreEqual(new byte[] { 1 }, new byte[] { 2 }));

			List<int> list = null;
			// Add through a null reference creates the list; RemoveLocked reports whether the item
			// was there, and FlushLocked hands back the contents and leaves the collection empty.
			Utility.Add(ref list, 4);
			Assert.True(list.RemoveLocked(4));
			Assert.False(list.RemoveLocked(4));
			list.Add(7);
			Assert.Equal(new[] { 7 }, list.FlushLocked());
			Assert.Empty(list);

			Dictionary<string, int> dict = null;
			Utility.Add(ref dict, "k", 3);
			Assert.Equal(3, dict.GetValueOr("k", 0));
			Assert.Equal(9, dict.GetValueOr("none", 9));
			Assert.Single(dict.FlushLocked());
			Assert.Empty(dict);

			var queue = new ConcurrentQueue<int>(new[] { 1, 2 });
			Assert.Equal(new[] { 1, 2 }, queue.Flush().ToArray());
			Assert.True(queue.IsEmpty);

			// The ideographic space U+3000 counts as blank alongside space and tab.
			Assert.True(" \t\u3000".IsBlank());
			Assert.True(((string)null).IsNullOrBlank());
			Assert.True("a ".IsNotBlank());
			Assert.Equal(5, ((int?)null).GetValueOr(5));

			var d = new Disposable();
			// The second Dispose must not run DisposeImpl again, so Count stays 1 and Disposed is
			// true although the first call threw.
			d.Dispose();
			d.Dispose();
			Assert.True(d.Disposed);
			Assert.Equal(1, d.Count);
		}
	}
}
