using System;

namespace Ixrodor.Visualite {
	/// <summary>
	/// <see cref="Visualet"/> に対する マウス入出力を表します。
	/// </summary>
	[Flags()]
	public enum MouseButtons {
		/// <summary>
		/// Each value is a separate bit, so buttons can be combined.
		/// </summary>
		None = 0,
		Left = 1,
		Right = 2,
		Middle = 16,
	}
}
