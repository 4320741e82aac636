/*
 * Label stores setter calls in pending "updated" fields, and LayoutSelf applies them to the
 * "current" fields on the layout pass. Each pending value is taken with Interlocked.Exchange, so
 * setters can run alongside layout. Font or text changes re-measure the text and resize the
 * element. Text, font or color changes drop the cached texture. Draw renders the lines into an
 * offscreen canvas once, keeps it as a texture, and copies it into ContentBox on every draw.
 * BindSurface releases the owned resources, and layout and drawing rebuild them.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Ixrodor;
using Ixrodor.Gfx;
using Brush = Ixrodor.Gfx.Brush;

namespace Ixrodor.Visualite.Components {
	/// <summary>
	/// キャンバス上に文字列を描画します。
	/// </summary>
	public class Label : Visualet {
		/// <summary>
		/// Environment.NewLine comes first, so where it is "\r\n" a CR LF pair splits once instead
		/// of producing an extra empty line.
		/// </summary>
		private static readonly string[] LINE_SEPARATORS = { Environment.NewLine, "\r", "\n" };

		/// <summary>
		/// The getters return these current values, applied at the last layout, not values still
		/// pending.
		/// </summary>
		private Color currentFore = Color.White;
		private Color currentEdge = Color.Black;
		private Color currentFill = Color.Transparent;
		private string currentFontFamily = "ＭＳ Ｐゴシック";
		private int currentFontWeight = (int) FontWeight.Normal;
		private float currentFontSize = 16;
		private string currentText;

		/// <summary>
		/// In the pending fields, null, 0, -1 and NaN mean "no change pending".
		/// </summary>
		private string updatedText = string.Empty;
		private int updatedFore, updatedEdge, updatedFill;
		private string updatedFontFamily = null;
		private int updatedFontWeight = -1;
		private float updatedFontSize = float.NaN;

		// 自前のレンダリング資源たち
		private Texture buffer;
		private TextFormat tfTitle;
		private Brush brushFore, brushEdge, brushFill;

		/// <summary>
		/// <see cref="Label"/>クラスの新しいインスタンスを初期化します。
		/// </summary>
		public Label() {
			TextAlign = HorizontalAlignment.Left;
			this.Opacity = 1;
		}

		/// <summary>
		/// 文字を返します。
		/// </summary>
		public string RenderingText { get { return currentText; } }

		/// <summary>
		/// 文字の色を返します。
		/// </summary>
		public Color ForeColor { get { return currentFore; } }

		/// <summary>
		/// 文字の枠色を返します。
		/// </summary>
		public Color EdgeColor { get { return currentEdge; } }

		/// <summary>
		/// 塗りつぶし色を返します。
		/// </summary>
		public Color FillColor { get { return currentFill; } }

		/// <summary>
		/// フォント名を返します。
		/// </summary>
		public string FontFamily { get { return currentFontFamily; } }

		/// <summary>
		/// フォントの太さを返します。
		/// </summary>
		public FontWeight FontWeight { get { return (FontWeight) currentFontWeight; } }

		/// <summary>
		/// フォントのサイズを返します。
		/// </summary>
		public float FontSize { get { return currentFontSize; } }

		/// <summary>
		/// 不透明度を設定します。
		/// </summary>
		public float Opacity { get; set; }

		/// <summary>
		/// 文字の水平方向の揃え位置を設定します。
		/// </summary>
		public HorizontalAlignment TextAlign { get; set; }

		/// <summary>
		/// 表示する文字を変更を予約します。
		/// </summary>
		/// <param name="text">新しい表示文言。</param>
		public void SetText(string text) {
			updatedText = text;
		}

		/// <summary>
		/// 文字の色を設定を予約します。
		/// </summary>
		/// <param name="c">新しい色</param>
		public void SetForeColor(Color c) {
			// Zero is the "nothing pending" marker, so a color whose ARGB is 0 is stored as a
			// nonzero value; otherwise LayoutSelf would ignore it.
			int argb = c.ToArgb();
			if (argb == 0) {
				argb = 0xFF;
			}

			updatedFore = argb;
		}

		/// <summary>
		/// 文字の枠の色を設定を予約します。
		/// </summary>
		/// <param name="c">新しい色</param>
		public void SetEdgeColor(Color c) {
			int argb = c.ToArgb();
			if (argb == 0) {
				argb = 0xFF;
			}

			updatedEdge = argb;
		}

		/// <summary>
		/// 塗りつぶし色の設定を予約します。
		/// </summary>
		/// <param name="c">新しい色</param>
		public void SetFillColor(Color c) {
			int argb = c.ToArgb();
			if (argb == 0) {
				argb = 0xFF;
			}

			updatedFill = argb;
		}

		/// <summary>
		/// フォントの設定を予約します。
		/// </summary>
		/// <param name="family">フォント名</param>
		/// <param name="weight">フォントの太さ</param>
		/// <param name="sizeInPoint">ポイントサイズ</param>
		public void SetFont(string family, FontWeight weight, float sizeInPoint) {
			updatedFontFamily = family;
			updatedFontWeight = (int) weight;
			updatedFontSize = sizeInPoint;
		}

		#region implementation of Visualet
		protected override void DisposeSelf() {
			// Passing nulls reuses the release path, which disposes every owned resource.
			BindSurface(null, null, null);
		}

		protected override void BindSurface(Device device, Canvas canvas, Surface surface) {
			Utility.DisposeAndNull(ref buffer);
			Utility.DisposeAndNull(ref tfTitle);
			Utility.DisposeAndNull(ref brushFore);
			Utility.DisposeAndNull(ref brushEdge);
			Utility.DisposeAndNull(ref brushFill);
		}

		protected override bool LayoutSelf(DrawContext context) {
			bool relayout = false;

			#region フォント更新検査
			// Each Exchange reads and resets in one step, so a setter racing with layout is
			// applied now or on the next pass, not dropped.
			var family = Interlocked.Exchange(ref updatedFontFamily, null);
			var weight = Interlocked.Exchange(ref updatedFontWeight, -1);
			var size = Interlocked.Exchange(ref updatedFontSize, float.NaN);

			// tfTitle is null on the first layout and after BindSurface, so the text format is
			// rebuilt from the current values even with nothing pending.
			if (this.tfTitle == null || family != null || weight >= 0 || !float.IsNaN(size)) {
				// 未設定項目に既存の値を適用
				if (family == null) {
					family = this.currentFontFamily;
				} else {
					this.currentFontFamily = family;
				}

				if (weight == -1) {
					weight = this.currentFontWeight;
				} else {
					this.currentFontWeight = weight;
				}

				// 未設定項目に既存の値を適用
				if (float.IsNaN(size)) {
					size = this.currentFontSize;
				} else {
					this.currentFontSize = size;
				}

				Utility.DisposeAndNull(ref tfTitle);
				this.tfTitle = context.Device.CreateTextFormat(family, (FontWeight) weight, size);
				relayout = true;
			}
			#endregion

			// A new font re-measures the current text even when no text is queued, because relayout
			// bypasses the equality check.
			var text = Interlocked.Exchange(ref updatedText, null) ?? (relayout ? this.currentText : null);
			// Example: queuing the same text again with no font change skips re-measuring; a new
			// font re-measures the same text because relayout is true.
			if (text != null && (text != this.currentText || relayout)) {
				Utility.DisposeAndNull(ref buffer);

				// 必要なサイズを計算して領域を確保
				this.currentText = text;
				var ts = tfTitle.MeasureText(text);
				var w = (int) Math.Ceiling(ts.Width);
				var h = (int) Math.Ceiling(ts.Height);
				// This matches the 4-pixel gap Draw adds between lines; "a\nb" splits into 2
				// pieces, adding 4 to the measured height.
				h += 4 * (text.Split(LINE_SEPARATORS, StringSplitOptions.None).Length - 1); // 行の間隔を足しておく

				this.SizeTo(w, h);
			}


			#region 色更新検査
			// Only colors whose pending value is nonzero are applied, so a call to one setter
			// leaves the other two colors unchanged.
			int fore = Interlocked.Exchange(ref updatedFore, 0);
			int edge = Interlocked.Exchange(ref updatedEdge, 0);
			int fill = Interlocked.Exchange(ref updatedFill, 0);


			if (fore != 0 || edge != 0 || fill != 0) {
				// 変更された色を現在値へ反映
				if (fore != 0) {
					this.currentFore = Color.FromArgb(fore);
				}

				if (edge != 0) {
					this.currentEdge = Color.FromArgb(edge);
				}

				if (fill != 0) {
					this.currentFill = Color.FromArgb(fill);
				}

				// キャンバスの再構築
				Utility.DisposeAndNull(ref buffer);
			}
			#endregion

			// This always returns true, whether or not anything changed.
			return true;
		}

		protected override void Draw(DrawContext context) {
			if (this.buffer == null) {
				// Empty text usually measures to zero width, so nothing is rendered and buffer
				// stays null until a later layout.
				if (this.currentText == null || this.Width == 0 || this.Height == 0) {
					return;
				}

				using (var c = context.Device.CreateCanvas((int) Math.Ceiling(this.Width), (int) Math.Ceiling(this.Height))) {
					using (var s = c.CreateSurface(false)) {
						using (var foreBrush = s.CreateBrush(this.currentFore))
						using (var edgeBrush = s.CreateBrush(this.currentEdge))
						using (var fillBrush = s.CreateBrush(this.currentFill)) {
							using (var dc = s.BeginDraw()) {
								// The fill rectangle is drawn only when the fill color has some
								// alpha, so the default Transparent fill adds no drawing work.
								if (this.currentFill.A > 0) {
									dc.Fill(fillBrush, new Rectangle(0, 0, c.Width, c.Height));
								}

								var tf = this.tfTitle;
								int i = 0;
								foreach (var line in this.currentText.Split(LINE_SEPARATORS, StringSplitOptions.None)) {
									float x = 0.0f;
									// Line i starts at i times (font line height + 4), the same
									// spacing LayoutSelf added to the height.
									float y = (tf.Height + 4) * i;

									if (this.TextAlign != HorizontalAlignment.Left) {
										// 中央揃え・右揃え対応
										var size = tfTitle.MeasureText(line);
										switch (this.TextAlign) {
											case HorizontalAlignment.Right:
												// Right alignment keeps the fractional offset, while
												// Center truncates it to a whole pixel.
												x = this.Width - size.Width;
												break;

											case HorizontalAlignment.Center:
												x = (int) ((this.Width - size.Width) / 2);
												break;
										}
									}

									// 縁取りあり描画
									dc.DrawEdgedText(line, tf, foreBrush, edgeBrush, x, y, 1.5f);


									i++;
								}
							}
						}
					}

					// The texture is created from the canvas while the canvas is still alive,
					// before the using block disposes it.
					buffer = context.Surface.CreateTexture(c);
				}
			}


			// The opacity-scaled DrawImage path runs only when the context supports alpha and
			// Opacity is not 1. Otherwise the cached texture is drawn unscaled.
			if (context.Alpha && Opacity != 1) {
				// 不透明度を掛けて合成
				context.Context.DrawImage(this.buffer, this.ContentBox, 0, 0, this.buffer.Width, this.buffer.Height, GraphicsUnit.Pixel, Opacity);
			} else {
				context.Context.DrawImageUnscaled(this.buffer, this.ContentBox);
			}
		}
		#endregion
	}

}
