/*
 * Implements Context with GDI+, drawing through a Graphics that belongs to the GdiSurface that
 * created it; the context never disposes that Graphics. Pen, brush, texture and text-format
 * wrappers are cast back to their System.Drawing objects through NativeObject, so only the GDI
 * wrappers work here. GetDC must be followed by ReleaseDC, and BeginTransform by EndTransform,
 * because each pair shares state saved in fields.
 */
using System;
using Drawing = System.Drawing;
using Drawing2D = System.Drawing.Drawing2D;
using Imaging = System.Drawing.Imaging;
using Text = System.Drawing.Text;
using Win32 = Ixrodor.Win32;

namespace Ixrodor.Gfx.Gdi
{
    /// <summary>
    /// <see cref="Gfx.Surface"/> の描画コンテキストを表します。
    /// </summary>
    internal sealed class GdiContext : Context
    {
        private readonly GdiCanvas canvas;
        private readonly Drawing.Graphics g;
        private readonly IntPtr dcScreen;
        private readonly IntPtr dcMemory;

        private IntPtr bmphandle;
        private IntPtr oldobject;
        /// <summary>
        /// Kept for the life of the context and reused by every translucent DrawTextureImpl call.
        /// </summary>
        private readonly Imaging.ColorMatrix cm = new Imaging.ColorMatrix();
        private readonly Imaging.ImageAttributes ia = new Imaging.ImageAttributes();
        private readonly Drawing.PointF[] destPoints = new Drawing.PointF[3];
        private Drawing2D.Matrix matrix;
        private Drawing.PointF oldorigin;

        #region ctor/dctor

        public GdiContext(GdiCanvas canvas, Drawing.Graphics g) {
            this.canvas = canvas;
            this.g = g;
            // GetDC with a zero window handle returns the screen DC. The memory DC is made
            // compatible with it, and both are released in DisposeImpl, memory DC first.
            dcScreen = Win32.User32.GetDC(IntPtr.Zero);
            dcMemory = Win32.Gdi32.CreateCompatibleDC(dcScreen);
        }

        protected override void DisposeImpl() {
            Win32.Gdi32.DeleteDC(dcMemory);
            Win32.User32.ReleaseDC(IntPtr.Zero, dcScreen);
        }
        #endregion

        /// <summary>
        /// デバイスコンテキストを取得します。
        /// </summary>
        /// <returns></returns>
        public override IntPtr GetDC() {
            Drawing.Bitmap bitmap = (Drawing.Bitmap) canvas.NativeObject;
            // GetHbitmap builds a new GDI bitmap from the canvas pixels, using transparent black
            // as the background. The returned DC draws into that GDI bitmap, not into the canvas
            // Bitmap.
            this.bmphandle = bitmap.GetHbitmap(Drawing.Color.FromArgb(0));
            this.oldobject = Win32.Gdi32.SelectObject(dcMemory, bmphandle);
            return dcMemory;
        }

        /// <summary>
        /// <see cref="GetDC"/> メソッドで取得したデバイスコンテキストを解放します。
        /// </summary>
        public override void ReleaseDC() {
            // The old object is selected back first, because a GDI bitmap must not be deleted
            // while it is still selected into a DC.
            Win32.Gdi32.SelectObject(dcMemory, oldobject);
            Win32.Gdi32.DeleteObject(bmphandle);
        }

        /// <summary>
        /// 座標変換を開始します。
        /// </summary>
        public override void BeginTransform() {
            matrix = g.Transform;
            // Moves the origin into the matrix: it is saved, cleared so the public methods stop
            // adding it, and applied as a translation. Later Scale and Rotate calls then act about
            // that point, so with origin (10, 20), RotateTransform(90) turns around (10, 20)
            // instead of (0, 0).
            oldorigin = this.origin;
            this.origin = Drawing.PointF.Empty;
            g.TranslateTransform(oldorigin.X, oldorigin.Y);
        }

        /// <summary>
        /// 座標変換を終了します。
        /// </summary>
        public override void EndTransform() {
            // Restores both the matrix and the origin saved by BeginTransform. The Graphics keeps
            // a copy of the matrix, so the saved one is released here.
            g.Transform = matrix;
            matrix.Dispose();
            origin = oldorigin;
        }

        /// <summary>
        /// 座標変換のマトリックス値をすべて初期化します。
        /// </summary>
        public override void ResetTransform() {
            g.ResetTransform();
        }

        /// <summary>
        /// 現在の座標平面を平行移動します。
        /// </summary>
        public override void TranslateTransform(float dx, float dy) {
            g.TranslateTransform(dx, dy);
        }

        /// <summary>
        /// 現在の座標平面を拡大します。
        /// </summary>
        public override void ScaleTransform(float sx, float sy) {
            g.ScaleTransform(sx, sy);
        }

        /// <summary>
        /// 現在の座標平面を指定された角度だけ回転し、座標変換のマトリックスに回転の情報を付加します。
        /// </summary>
        public override void RotateTransform(float angle) {
            g.RotateTransform(angle);
        }

        /// <summary>
        /// 描画対象を (0, 0, 0, 0) で上書きして初期化します。
        /// </summary>
        public override void Clear() {
            g.Clear(Drawing.Color.FromArgb(0));
        }

        /// <summary>
        /// 描画対象を (a, r, g, b) で上書きして初期化します。
        /// </summary>
        public override void Clear(float a, float r, float g, float b) {
            // Components from 0 to 1 are scaled by 255 and truncated, so 0.5 gives 127. A value
            // such as 1.01 gives 257, which makes Color.FromArgb throw.
            this.g.Clear(Drawing.Color.FromArgb((int) (a * 255), (int) (r * 255),
                (int) (g * 255), (int) (b * 255)));
        }

        /// <summary>
        /// 線を描画します。
        /// </summary>
        protected override void DrawLineImpl(Pen pen, Drawing.PointF p0, Drawing.PointF p1) {
            // Both ends move half a pixel onto pixel centres, so (3, 4) becomes (3.5, 4.5).
            p0.X += 0.5f;
            p0.Y += 0.5f;
            p1.X += 0.5f;
            p1.Y += 0.5f;
            g.DrawLine((Drawing.Pen) pen.NativeObject, p0, p1);
        }

        protected override void DrawRectangleImpl(Pen pen, Drawing.RectangleF rectangle) {
            // Moves the corner in by half a pixel and shrinks width and height by one. For
            // example, (0, 0, 10, 10) becomes (0.5, 0.5, 9, 9), and a one-pixel outline then
            // covers pixels 0 to 9.
            rectangle.Inflate(-0.5f, -0.5f);
            g.DrawRectangle((Drawing.Pen) pen.NativeObject,
                rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height);
        }

        /// <summary>
        /// 色で塗りつぶされた長方形を表示します。
        /// </summary>
        protected override void FillRectangleImpl(Brush brush, Drawing.RectangleF rectangle) {
            g.FillRectangle((Drawing.Brush) brush.NativeObject, rectangle);
        }

        /// <summary>
        /// テクスチャを描画します。
        /// </summary>
        protected override void DrawTextureImpl(Texture bitmap,
            Drawing.RectangleF src, Drawing.RectangleF dst, float alpha) {
            Drawing.Image image = (Drawing.Image) bitmap.NativeObject;
            // The comparison is exact: only an alpha of exactly 1 takes the plain path, and any
            // other value goes through the colour matrix.
            if (alpha == 1) {
                g.DrawImage(image, dst, src, Drawing.GraphicsUnit.Pixel);
            } else {
                destPoints[0] = new Drawing.PointF(dst.X, dst.Y);
                destPoints[1] = new Drawing.PointF(dst.Right, dst.Y);
                destPoints[2] = new Drawing.PointF(dst.X, dst.Bottom);
                cm.Matrix00 = 1f;
                cm.Matrix11 = 1f;
                cm.Matrix22 = 1f;
                // A diagonal matrix with alpha in Matrix33 scales each pixel's alpha, so 0.5
                // halves it and leaves the colour unchanged.
                cm.Matrix33 = alpha;
                cm.Matrix44 = 1f;
                ia.SetColorMatrix(cm);
                g.DrawImage(image, destPoints, src, Drawing.GraphicsUnit.Pixel, ia);
            }
        }

        /// <summary>
        /// 文字列を描画します。
        /// </summary>
        protected override void DrawTextImpl(string text, TextFormat format,
            Drawing.RectangleF layout, Brush brush) {
            // The hint is set on the shared Graphics and stays in effect for any later drawing on
            // it.
            if (AsciiArtCompatible)
                g.TextRenderingHint = Text.TextRenderingHint.AntiAliasGridFit;
            else
                g.TextRenderingHint = Text.TextRenderingHint.AntiAlias;
            g.DrawString(text, (Drawing.Font) format.NativeObject,
                (Drawing.Brush) brush.NativeObject, layout);
        }
    }
}
