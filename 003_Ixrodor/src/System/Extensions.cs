/*
 * Extension helpers for falling back from an empty nullable and for testing whether a string holds
 * only whitespace. IsNotBlank and IsNullOrBlank both defer to IsBlank's scan, and nothing here
 * keeps state.
 */
namespace System
{
	public static class NullableExtensions
	{
		public static T GetValueOr<T>(this Nullable<T> self, T alternative) where T : struct
		{
			return self.HasValue ? self.Value : alternative;
		}

		/// <summary>
		/// The return type is Object, so the result is either the boxed struct or the alternative
		/// as given.
		/// </summary>
		public static Object GetValueOr<T>(this Nullable<T> self, Object alternative) where T : struct
		{
			return self.HasValue ? self.Value : (Object)alternative;
		}
	}

	public static class StringExtensions
	{
		// 標準では含まれない Unicode のホワイトスペースとして Zs に分類される Ideographic Space を半角空白と同様に扱う
		public static bool IsBlank(this String self)
		{
			// An empty string skips the loop and counts as blank. A null string throws here, so
			// null input belongs in IsNullOrBlank.
			for (Int32 i = 0; i < self.Length; i++) {
			    switch(self[i]) {
					case '　': case '\t': case '\n': case '\r': case ' ':
						break;
					default:
			    		return false;
				}
			}

			return true;
		}

		public static bool IsNotBlank(this String self)
		{
			return !self.IsBlank();
		}

		public static bool IsNullOrBlank(this String self)
		{
			return self == null || self.IsBlank();
		}
	}
}
