using Drawing = System.Drawing;
using Drawing2D = System.Drawing.Drawing2D;
using Text = System.Drawing.Text;
using Imaging = System.Drawing.Imaging;

namespace Ixrodor.Gfx.Gdi
{
    /// <summary>
    /// <see cref="Gfx.Device"/> 上で利用される文字書式を表します。
    /// </summary>
    internal sealed class GdiTextFormat : TextFormat
    {
        private readonly Drawing.Font font;
        /// <summary>
        /// Used only to obtain a Graphics for measuring; its 16 × 16 size does not limit the
        /// measured text.
        /// </summary>
        private readonly Drawing.Bitmap refimg = new Drawing.Bitmap(16, 16,
            Imaging.PixelFormat.Format32bppPArgb);

        public GdiTextFormat(Drawing.Font font) {
            this.font = font;
        }

        /// <summary>
        /// Both the font and the reference image belong to this format.
        /// </summary>
        protected override void DisposeImpl() {
            font.Dispose();
            refimg.Dispose();
        }

        /// <summary>
        /// 書式の基になる <see cref="System.Drawing.Font"/> を取得します。
        /// (透過プロパティ用)
        /// </summary>
        internal override object NativeObject {
            get { return font; }
        }

        /// <summary>
        /// 書体の名前を取得します。
        /// </summary>
        public override string FamilyName {
            get { return font.FontFamily.Name; }
        }

        /// <summary>
        /// 書体のポイントサイズを取得します。
        /// </summary>
        public override float SizeInPoints {
            get { return font.SizeInPoints; }
        }

        /// <summary>
        /// 書式で描画される文字の高さを取得します。
        /// </summary>
        public override float Height {
            // Font.Height is the line spacing in pixels, as an int.
            get { return font.Height; }
        }

        /// <summary>
        /// 文字の太さを取得します。
        /// </summary>
        public override FontWeight Weight {
            get {
                if (!font.Bold)
                    return FontWeight.Normal;

                return FontWeight.Bold;
            }
        }

        /// <summary>
        /// 指定された文字列が出力される時の描画領域を幅と高さを用いて算出します。
        /// </summary>
        public override Drawing.SizeF MeasureText(string text, float maxWidth, float maxHeight) {
            // A new Graphics per call, disposed at once. The hints match the antialiased drawing
            // mode so measurements agree with it. The text wraps within maxWidth and maxHeight.
            using (var g = Drawing.Graphics.FromImage(refimg)) {
                g.TextRenderingHint = Text.TextRenderingHint.AntiAlias;
                g.SmoothingMode = Drawing2D.SmoothingMode.HighQuality;
                g.PixelOffsetMode = Drawing2D.PixelOffsetMode.Default;
                return g.MeasureString(text, font, new Drawing.SizeF(maxWidth, maxHeight));
            }
        }
    }
}
