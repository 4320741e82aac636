/*
 * Fallback lookups for Dictionary, plus a drain that copies and empties a dictionary while holding
 * a lock on the dictionary itself.
 */
using System.Linq;

namespace System.Collections.Generic
{
	public static class DictionaryExtensions
	{
		public static TValue GetValueOr<TKey, TValue>(this Dictionary<TKey, TValue> self, TKey key, TValue defaultValue)
		{
			TValue value;
			return self.TryGetValue(key, out value) ? value : defaultValue;
		}

		public static TValue GetValueOr<TKey, TValue>(this Dictionary<TKey, TValue> self, TKey key)
		{
			return self.GetValueOr(key, default(TValue));
		}

		public static KeyValuePair<TKey, TValue>[] FlushLocked<TKey, TValue>(this Dictionary<TKey, TValue> self)
		{
			// The copy and the clear share one lock, so an entry added by another thread that
			// locks the same dictionary cannot slip in between them.
			lock(self) {
				var array = self.ToArray();
				self.Clear();
				return array;
			}
		}
	}
}
