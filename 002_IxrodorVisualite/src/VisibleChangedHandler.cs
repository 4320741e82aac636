namespace Ixrodor.Visualite {
	/// <summary>
	/// 画面表示判定を表すデリゲートです。
	/// </summary>
	/// <param name="sender">発生元</param>
	/// <param name="value">表示されていれば true、裏に隠れていれば false</param>
	public delegate void VisibleChangedHandler(Visualet sender, bool value);
}
