namespace Ixrodor.Visualite {
	/// <summary>
	/// <see cref="Visualet.Relocate(Ixrodor.Visualite.PositioningTarget, Ixrodor.Visualite.PositioningPoint, Ixrodor.Visualite.PositioningTarget, Ixrodor.Visualite.PositioningPoint)"/>
	/// による座標の位置合わせの基準地点を表します。
	/// </summary>
	public enum PositioningPoint {
		/// <summary>
		/// <see cref="Visualet.Relative"/> と <see cref="Visualet.Absolute"/> の始点を表します。
		/// </summary>
		Begin,
		/// <summary>
		/// <see cref="Visualet.Relative"/> と <see cref="Visualet.Absolute"/> の終点を表します。
		/// </summary>
		Last,
		/// <summary>
		/// <see cref="Visualet.Relative"/> と <see cref="Visualet.Absolute"/> の中央を表します。
		/// </summary>
		Center
	}
}
