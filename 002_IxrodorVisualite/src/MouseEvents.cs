namespace Ixrodor.Visualite {
	/// <summary>
	/// <see cref="Visualet"/> に対する マウス入出力を表します。
	/// </summary>
	public enum MouseEvents {
		/// <summary>
		/// None is the default value 0 and stands for no mouse event.
		/// </summary>
		None,
		/// <summary>
		/// マウスカーソルがVisualet領域で移動したことを表します。
		/// </summary>
		Move,
		/// <summary>
		/// Visualet領域でマウスボタンを押下したことを表します。
		/// </summary>
		Down,
		/// <summary>
		/// Visualet領域で押下していたマウスボタンを離したことを表します。
		/// </summary>
		Up,
		/// <summary>
		/// Visualet領域でマウスボタンをクリック(押下と離すを1セット)したことを表します。
		/// </summary>
		Click,
		/// <summary>
		/// Visualet領域でマウスボタンをダブルクリック(クリックを2セット)したことを表します。
		/// </summary>
		DoubleClick
	}
}
