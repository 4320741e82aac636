/*
 * Scales a TimeSpan or takes its absolute value by converting it to TotalSeconds as a Double and
 * back through TimeSpan.FromSeconds. On .NET Framework, FromSeconds rounds the result to the
 * nearest millisecond.
 */
namespace Ixrodor
{
	using System;

	public static class TimeSpanExtensions
	{
		public static TimeSpan Multiply(this TimeSpan time, Double scale) { return TimeSpan.FromSeconds(time.TotalSeconds * scale); }

		public static TimeSpan Divide(this TimeSpan time, Double scale) { return TimeSpan.FromSeconds(time.TotalSeconds / scale); }

		public static TimeSpan Abs(this TimeSpan time) { return TimeSpan.FromSeconds(Math.Abs(time.TotalSeconds)); }
	}
}
