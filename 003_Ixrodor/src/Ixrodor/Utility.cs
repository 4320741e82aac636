/*
 * Static helpers shared across the program. The static constructor resolves the executable's
 * folder, path and assembly version once, falling back to the current directory when the entry
 * assembly's location cannot be read. The collection helpers lock on either the collection or a
 * given object around a copy, so writers must lock on that same object. The stream helpers call
 * Read repeatedly until the requested count is met or the stream ends.
 */
using System;
using System.IO;
using System.Threading;
using System.Reflection;
using System.Linq;
using System.Collections.Generic;

namespace Ixrodor
{
	public static class Utility
	{
		/// <summary>
		/// The "ff" specifier keeps hundredths of a second. Serialize drops anything finer, and
		/// GetDateTime requires exactly two fraction digits.
		/// </summary>
		const String DateTimeFormat = "yyyy/MM/dd HH:mm:ss.ff";

		public static readonly String     AppPath;
		public static readonly String     AppFile;
		public static readonly Version    ProgramVersion;

		static Utility()
		{
			try {
				// GetEntryAssembly can return null, for example when called from unmanaged code.
				// The resulting exception selects the fallback below.
				AppPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
				AppFile = Path.Combine(AppPath, "ixrodor.exe");
			} catch(Exception) {
				AppPath = Environment.CurrentDirectory;
				AppFile = "ixrodor.exe";
			}

			// If the file is missing or its assembly name cannot be read, ProgramVersion stays
			// null.
			if (File.Exists(AppFile)) {
				try { ProgramVersion = AssemblyName.GetAssemblyName(AppFile).Version; }
				catch(Exception) { }
			}
		}

		public static DateTime GetDateTime(String dt)
        {
			return InvariantDateTime.ParseExact(dt, DateTimeFormat);
		}

		public static String Serialize(DateTime dt) { return dt.ToInvariantString(DateTimeFormat); }

		/// <summary>
		/// When two threads race on a null reference, CompareExchange stores only the first new
		/// list, and both threads then add to that list.
		/// </summary>
		public static void Add<TValue>(ref List<TValue> list, TValue value)
		{
			if (list == null)
				Interlocked.CompareExchange(ref list, new List<TValue>(), null);
			list.Add(value);
		}

		public static void Add<TKey, TValue>(ref Dictionary<TKey, TValue> dict, TKey key, TValue value)
		{
			if (dict == null)
				Interlocked.CompareExchange(ref dict, new Dictionary<TKey, TValue>(), null);
			dict.Add(key, value);
		}

		public static T[] FlushLocked<T>(this List<T> list) {
			lock(list) {
				var array = list.ToArray();
				list.Clear();
				return array;
			}
		}
	
		public static T[] ToArrayLocked<T>(this List<T> list) {
			lock(list) return list.ToArray();
		}

		public static T[] ToArrayLocked<T>(this IEnumerable<T> list) {
			lock(list) return list.ToArray();
		}

		public static T[] ToArrayLockedWith<T>(this List<T> list, object lockobj) {
			lock(lockobj) return list.ToArray();
		}

		public static T[] ToArrayLockedWith<T>(this IEnumerable<T> list, object lockobj) {
			lock(lockobj) return list.ToArray();
		}
	
		/// <summary>
		/// The selector runs inside the lock, so it should not block for long or take other locks.
		/// </summary>
		public static TResult[] ToArrayLocked<TElement, TResult>(this IEnumerable<TElement> list, Func<TElement, TResult> selector) {
			lock(list) return list.Select(selector).ToArray();
		}

		public static TResult[] ToArrayLockedWith<TElement, TResult>(this IEnumerable<TElement> list, Func<TElement, TResult> selector, object lockobj) {
			lock(lockobj) return list.Select(selector).ToArray();
		}
	
		public static bool RemoveLocked<T>(this IList<T> list, T item) {
			lock(list) return list.Remove(item);
		}

		/// <summary>
		/// Sets the handle to wake the thread, then waits up to 15 seconds for it to end, and logs
		/// the name on timeout. The handle is closed under locker so that code holding the same
		/// lock, such as CacheList.Add setting its signal under lock(this), does not find it closed
		/// partway through.
		/// </summary>
		public static void JoinSafely(this Thread self, EventWaitHandle handle, object locker)
		{
			handle.Set();
			// Joining the current thread would never return, and joining an unstarted thread
			// throws, so both cases are skipped.
			if (self != null && self != Thread.CurrentThread && self.ThreadState != ThreadState.Unstarted && !self.Join(15 * 1000)) {
				Console.WriteLine("===== JoinSafety Detected DEADLOCK: {0} =====", self.Name);
			}
			if (locker == null) {
				handle.Close();
			} else {
				lock(locker) handle.Close();
			}
		}

		public static void WriteBytes(this Stream stream, byte[] data) { stream.Write(data, 0, data.Length); }

		/// <summary>
		/// Read may return fewer bytes than asked, hence the loop. If the stream ends early, the
		/// array keeps its full length: asking for 10 bytes from 6 remaining gives 6 data bytes
		/// followed by 4 zeros.
		/// </summary>
		public static byte[] ReadBytes(this Stream stream, int length)
		{
		    if (length < 0)
				throw new ArgumentOutOfRangeException("length must be 0 or more");
	
			var data = new byte[length];
	
			int read = 0;
		    while(read < length) {
			    int r = stream.Read(data, read, length - read);
			    if (r == 0) break;
				read += r;
			}

			return data;
		}

		/// <summary>
		/// Reads 2048-byte chunks into separate arrays, then joins them. Example: 5000 bytes read
		/// in full chunks give pieces of 2048, 2048 and 904.
		/// </summary>
		public static byte[] ReadToEnd(this Stream stream)
		{
			var list = new List<byte[]>();
	
			var buffer = new byte[2048];
			while(true) {
				var read = stream.Read(buffer, 0, buffer.Length);
				if (read == 0) break;
				if (read < 0)  throw new IOException("read length is less than 0");
				var data = new byte[read];
				Array.Copy(buffer, data, data.Length);
				list.Add(data);
			}

			var array = new byte[list.Sum(e => e.Length)];
			var offs = 0;
			foreach(var data in list) {
				data.CopyTo(array, offs);
				offs += data.Length;
			}

			return array;
		}

		/// <summary>
		/// Returns the exception from Dispose instead of throwing it. It returns null when obj is
		/// null or disposal succeeds.
		/// </summary>
		public static Exception DisposeWithoutException(this IDisposable obj)
		{
			if (obj != null) {
				try {
					obj.Dispose();
				} catch(Exception ex) {
					return ex;
				}
			}
			return null;
		}
	
		public static void DisposeIfNotNull(this IDisposable obj) { if (obj != null) obj.Dispose(); }
	
		public static void DisposeAndNull<T>(ref T obj) where T: class, IDisposable
		{
			var swap = obj;
			if (swap != null) {
				// 先にnullにする => borrowing用に保持していた場合は無視する
				obj = null;
				swap.Dispose();
			}
		}

		/// <summary>
		/// Two nulls are equal and one null is not. Otherwise the arrays must have the same length
		/// and ordinally equal strings at every index.
		/// </summary>
		public static bool AreEqual(String[] arr1, String[] arr2)
		{
			if (arr1 == null && arr2 == null) return true;
			if (arr1 == null || arr2 == null) return false;
			if (arr1.Length != arr2.Length) return false;
			for(int i = 0; i < arr1.Length; i++) {
				if (arr1[i] != arr2[i]) return false;
			}
			return true;
		}

		public static bool AreEqual(byte[] arr1, byte[] arr2)
		{
			if (arr1 == null && arr2 == null) return true;
			if (arr1 == null || arr2 == null) return false;
			if (arr1.Length != arr2.Length) return false;
			for(int i = 0; i < arr1.Length; i++) {
				if (arr1[i] != arr2[i]) return false;
			}
			return true;
		}
	}
}
