/*
 * Implements Surface over a GdiCanvas image through one Graphics created from that image, with
 * high-quality smoothing and interpolation. Every context from BeginDraw draws through this same
 * Graphics. Pens, brushes and textures are made as GDI wrappers, and textures get their own copy
 * of the bitmap.
 */
using Drawing = System.Drawing;
using Drawing2D = System.Drawing.Drawing2D;

namespace Ixrodor.Gfx.Gdi
{
    /// <summary>
    /// <see cref="Gfx.Canvas"/> 上で描画を行うインターフェイスを表します。
    /// </summary>
    internal sealed class GdiSurface : Surface
    {
        private readonly GdiCanvas canvas;
        private readonly Drawing.Graphics g;

        /// <summary>
        /// Scales components from 0 to 1 by 255 and truncates, so (1, 0.5, 0, 0) gives ARGB (255,
        /// 127, 0, 0).
        /// </summary>
        private static Drawing.Color GetColorFromArgb(float a, float r, float g, float b) {
            return Drawing.Color.FromArgb((int) (a * 255), (int) (r * 255),
                (int) (g * 255), (int) (b * 255));
        }

        #region ctor/dctor
        /// <summary>
        /// 指定されたキャンバスを対象とする、特定の描画のためのサーフェスを定義します。
        /// </summary>
        public GdiSurface(GdiCanvas canvas, Drawing.Image image)
            : base(canvas) {
            this.canvas = canvas;
            g = Drawing.Graphics.FromImage(image);
            g.SmoothingMode = Drawing2D.SmoothingMode.HighQuality;
            g.InterpolationMode = Drawing2D.InterpolationMode.High;
        }

        protected override void DisposeImpl() {
            g.Dispose();
            // The Graphics is disposed before the base releases the shared pens, brushes and
            // toolkit.
            base.DisposeImpl();
        }
        #endregion

        /// <summary>
        /// このサーフェスへの描画を定義する <see cref="Gfx.Context"/> を初期化します。
        /// </summary>
        public override Context BeginDraw() {
            // Each context shares g, so a transform or text hint left set by one context is seen
            // by the next.
            return new GdiContext(canvas, g);
        }

        /// <summary>
        /// ペンオブジェクトを作成します。
        /// </summary>
        public override Pen CreatePen(float a, float r, float g, float b, float width) {
            return new GdiPen(new Drawing.Pen(GetColorFromArgb(a, r, g, b), width));
        }

        /// <summary>
        /// 塗りつぶしに使用する単色のブラシを作成します。
        /// </summary>
        public override Brush CreateBrush(float a, float r, float g, float b) {
            return new GdiBrush(new Drawing.SolidBrush(GetColorFromArgb(a, r, g, b)));
        }

        /// <summary>
        /// 画像バッファからテクスチャを構成して返します。
        /// </summary>
        public override Texture CreateTexture(Canvas original) {
            // The canvas image must be a Bitmap for this cast to succeed.
            return CreateTexture((Drawing.Bitmap) original.NativeObject);
        }

        /// <summary>
        /// 既存のグラフィックを使用してテクスチャを構築します。
        /// </summary>
        public override Texture CreateTexture(Drawing.Bitmap original) {
            // The texture gets its own clone, so it stays valid after the original is disposed.
            return new GdiTexture((Drawing.Bitmap) original.Clone());
        }
    }
}
