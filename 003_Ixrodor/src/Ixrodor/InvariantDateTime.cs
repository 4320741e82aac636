/*
 * Formats and parses dates with the invariant culture, so the text does not change with the
 * machine's regional settings. Each method forwards to the matching DateTime call with
 * DateTimeFormatInfo.InvariantInfo. The TryParseExact overloads that return DateTime? report
 * failure as null instead of through an out flag.
 */
namespace Ixrodor
{
	using System;
	using System.Globalization;

	public static class DateTimeExtensions
	{
		/// <summary>
		/// With the invariant culture, the "/" and ":" placeholders in a custom format always
		/// become a literal "/" and ":".
		/// </summary>
		public static String ToInvariantString(this DateTime self, String format) { return self.ToString(format, DateTimeFormatInfo.InvariantInfo); }

		/// <summary>
		/// A null input yields null rather than an empty string.
		/// </summary>
		public static String ToInvariantString(this DateTime? self, String format) { return self == null ? null : self.Value.ToInvariantString(format); }
	}

	public static class InvariantDateTime
	{
		/// <summary>
		/// Invalid text throws FormatException, while the TryParse forms return false instead.
		/// </summary>
		public static DateTime Parse(String s, DateTimeStyles style = DateTimeStyles.None)
		{
			return DateTime.Parse(s, DateTimeFormatInfo.InvariantInfo, style);
		}

		public static Boolean TryParse(String s, out DateTime result)
		{
			return DateTime.TryParse(s, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out result);
		}

		public static Boolean TryParse(String s, DateTimeStyles style, out DateTime result)
		{
			return DateTime.TryParse(s, DateTimeFormatInfo.InvariantInfo, style, out result);
		}

		/// <summary>
		/// The whole input must match the format, with no extra or missing characters.
		/// </summary>
		public static DateTime ParseExact(String s, String format, DateTimeStyles style = DateTimeStyles.None)
		{
			return DateTime.ParseExact(s, format, DateTimeFormatInfo.InvariantInfo, style);
		}

		/// <summary>
		/// Parsing succeeds if the input matches any one of the given formats.
		/// </summary>
		public static DateTime ParseExact(String s, String[] formats, DateTimeStyles style = DateTimeStyles.None)
		{
			return DateTime.ParseExact(s, formats, DateTimeFormatInfo.InvariantInfo, style);
		}

		public static Boolean TryParseExact(String s, String format, out DateTime result)
		{
			return DateTime.TryParseExact(s, format, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out result);
		}

		public static Boolean TryParseExact(String s, String format, DateTimeStyles style, out DateTime result)
		{
			return DateTime.TryParseExact(s, format, DateTimeFormatInfo.InvariantInfo, style, out result);
		}

		/// <summary>
		/// Failure becomes null, so callers can chain this with GetValueOr.
		/// </summary>
		public static DateTime? TryParseExact(String s, String format)
		{
			DateTime result;
			return TryParseExact(s, format, out result) ? result : (DateTime?)null;
		}

		public static DateTime? TryParseExact(String s, String format, DateTimeStyles style)
		{
			DateTime result;
			return TryParseExact(s, format, style, out result) ? result : (DateTime?)null;
		}
	}
}
