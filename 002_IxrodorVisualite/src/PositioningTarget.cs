using System.Windows.Forms;

namespace Ixrodor.Visualite {
	/// <summary>
	/// <see cref="Visualet.Relocate(Ixrodor.Visualite.PositioningTarget, Ixrodor.Visualite.PositioningPoint, Ixrodor.Visualite.PositioningTarget, Ixrodor.Visualite.PositioningPoint)"/>
	/// による座標の位置合わせの基準を表します。
	/// </summary>
	public enum PositioningTarget {
		/// <summary>
		/// 絶対座標系を表します。
		/// </summary>
		Root,
		/// <summary>
		/// 親となるVisualetの座標系を表します。(自分がVisualetの親なら自分を指します
		/// </summary>
		Mother,
		/// <summary>
		/// マウスカーソルを表します。
		/// </summary>
		MouseCursor,
	}
}
