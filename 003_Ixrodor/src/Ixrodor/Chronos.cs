/*
 * Time and thread primitives shared by the libraries: the current UTC time, sleeping, and the
 * creation of wait handles and threads. Threads are returned unstarted and unnamed, so callers
 * name and start them themselves.
 */
namespace Ixrodor
{
	using System;
	using System.Threading;

	public static class Chronos
	{
		/// <summary>
		/// 現在の UTC 時刻
		/// </summary>
		public static DateTime UtcNow { get { return DateTime.UtcNow; } }

		/// <summary>
		/// 指定ミリ秒だけ現在のスレッドを休止します。0 の場合は他のスレッドに実行を譲ります。
		/// </summary>
		public static void Sleep(int milliseconds) { Thread.Sleep(milliseconds); }

		/// <summary>
		/// 自動リセットイベントを作成します。
		/// </summary>
		public static EventWaitHandle CreateAutoResetEvent(bool initialState) { return new AutoResetEvent(initialState); }

		/// <summary>
		/// 開始前のスレッドを作成します。
		/// </summary>
		public static Thread CreateThread(ThreadStart start) { return new Thread(start); }
	}

	public static class ProcessorInfo
	{
		/// <summary>
		/// 複数のプロセッサが利用可能かどうか
		/// </summary>
		public static bool MulticoreAvailable { get { return Environment.ProcessorCount > 1; } }
	}
}
