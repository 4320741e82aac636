/*
 * Defines the drawing API callers use on a surface, split into thin public overloads and abstract
 * Impl methods that a backend implements. Every public drawing call adds the current origin to its
 * destination coordinates before it calls an Impl method, so backends receive coordinates that are
 * already shifted. Source rectangles of textures are never shifted. Integer overloads become float
 * through the Add extensions or casts and then follow the same path. Transform, clear and
 * device-context methods are left entirely to the backend, and the edged-text and image helpers
 * are built only from the Impl calls.
 */
using System;
using Drawing = System.Drawing;

namespace Ixrodor.Gfx
{
    /// <summary>
    /// <see cref="Gfx.Surface"/> の描画コンテキストを表します。
    /// </summary>
    public abstract class Context : DisposableImpl
    {
        /// <summary>
        /// Offset added to every destination point or rectangle by the public drawing methods. It
        /// starts at (0, 0) and changes only through SetOrigin or a subclass.
        /// </summary>
        protected Drawing.PointF origin;

        /// <summary>
        /// デバイスコンテキストを取得します。
        /// </summary>
        /// <returns></returns>
        public abstract IntPtr GetDC();
        /// <summary>
        /// <see cref="GetDC"/> メソッドで取得したデバイスコンテキストを解放します。
        /// </summary>
        public abstract void ReleaseDC();
        /// <summary>
        /// 座標変換を開始します。
        /// </summary>
        public abstract void BeginTransform();
        /// <summary>
        /// 座標変換を終了します。
        /// </summary>
        public abstract void EndTransform();
        /// <summary>
        /// 座標変換のマトリックス値をすべて初期化します。
        /// </summary>
        public abstract void ResetTransform();
        /// <summary>
        /// 現在の座標平面を平行移動します。
        /// </summary>
        public abstract void TranslateTransform(float dx, float dy);
        /// <summary>
        /// 現在の座標平面を拡大します。
        /// </summary>
        public abstract void ScaleTransform(float sx, float sy);
        /// <summary>
        /// 現在の座標平面を指定された角度だけ回転し、座標変換のマトリックスに回転の情報を付加します。
        /// </summary>
        public abstract void RotateTransform(float angle);
        /// <summary>
        /// 描画対象を (0, 0, 0, 0) で上書きして初期化します。
        /// </summary>
        public abstract void Clear();
        /// <summary>
        /// 描画対象を (a, r, g, b) で上書きして初期化します。
        /// </summary>
        public abstract void Clear(float a, float r, float g, float b);
        /// <summary>
        /// 線を描画します。
        /// </summary>
        protected abstract void DrawLineImpl(Pen pen, Drawing.PointF p0, Drawing.PointF p1);
        /// <summary>
        /// 長方形枠を描画します。
        /// </summary>
        protected abstract void DrawRectangleImpl(Pen pen, Drawing.RectangleF rectangle);
        /// <summary>
        /// 色で塗りつぶされた長方形を表示します。
        /// </summary>
        protected abstract void FillRectangleImpl(Brush brush, Drawing.RectangleF rectangle);
        /// <summary>
        /// テクスチャを描画します。
        /// </summary>
        protected abstract void DrawTextureImpl(Texture bitmap, Drawing.RectangleF src, Drawing.RectangleF dst, float alpha);
        /// <summary>
        /// 文字列を描画します。
        /// </summary>
        protected abstract void DrawTextImpl(string text, TextFormat format, Drawing.RectangleF layout, Brush brush);

        /// <summary>
        /// エッジ表示の効かないAA描画を行うかどうかを取得あるいは設定します。
        /// </summary>
        public bool AsciiArtCompatible { get; set; }

        /// <summary>
        /// 描画の原点を (x, y) に設定します。
        /// </summary>
        public void SetOrigin(float x, float y) {
            // Replaces the origin rather than accumulating it, so calling SetOrigin(5, 5) twice
            // leaves it at (5, 5). Calls drawn earlier keep the origin they were made with.
            origin = new Drawing.PointF(x, y);
        }

        /// <summary>
        /// 描画の原点を指定した点に設定します。
        /// </summary>
        public void SetOrigin(Drawing.PointF pt) {
            SetOrigin(pt.X, pt.Y);
        }

        /// <summary>
        /// 線を表示します。
        /// </summary>
        public void DrawLine(Pen pen, Drawing.Point p0, Drawing.Point p1) {
            // Example: with origin (10, 20), a line from (0, 0) to (4, 0) reaches DrawLineImpl as
            // (10, 20) to (14, 20).
            DrawLineImpl(pen, p0.Add(origin), p1.Add(origin));
        }

        /// <summary>
        /// 線を表示します。
        /// </summary>
        public void DrawLine(Pen pen, Drawing.PointF p0, Drawing.PointF p1) {
            DrawLineImpl(pen, p0.Add(origin), p1.Add(origin));
        }

        public void DrawRectangle(Pen pen, Drawing.Rectangle rectangle) {
            // Only X and Y move and the size passes through, so rectangle (1, 1, 5, 5) with origin
            // (10, 10) becomes (11, 11, 5, 5).
            DrawRectangleImpl(pen, rectangle.Add(origin));
        }

        public void DrawRectangle(Pen pen, Drawing.RectangleF rectangle) {
            DrawRectangleImpl(pen, rectangle.Add(origin));
        }

        public void FillRectangle(Brush brush, Drawing.Rectangle rectangle) {
            FillRectangleImpl(brush, rectangle.Add(origin));
        }

        public void FillRectangle(Brush brush, Drawing.RectangleF rectangle) {
            FillRectangleImpl(brush, rectangle.Add(origin));
        }

        /// <summary>
        /// 指定したテクスチャを起点となる dx, dy を指定して表示します。
        /// </summary>
        public void DrawTexture(Texture bitmap, Drawing.Rectangle src, Drawing.Rectangle dst, float alpha) {
            // Only the destination is shifted; src stays in texture pixel coordinates.
            DrawTextureImpl(bitmap, src, dst.Add(origin), alpha);
        }

        /// <summary>
        /// 指定したテクスチャを起点となる dx, dy を指定して表示します。
        /// </summary>
        public void DrawTexture(Texture bitmap, Drawing.RectangleF src, Drawing.RectangleF dst, float alpha) {
            DrawTextureImpl(bitmap, src, dst.Add(origin), alpha);
        }

        public void DrawText(string text, TextFormat format, Drawing.Rectangle layout, Brush brush) {
            // The layout box is shifted by the origin; wrapping and clipping inside it are left to
            // DrawTextImpl.
            DrawTextImpl(text, format, layout.Add(origin), brush);
        }

        public void DrawText(string text, TextFormat format, Drawing.RectangleF layout, Brush brush) {
            DrawTextImpl(text, format, layout.Add(origin), brush);
        }

        public void Fill(Brush brush, Drawing.Rectangle rectangle) {
            // Forwards without adding the origin because FillRectangle adds it; adding it here as
            // well would shift the fill twice.
            FillRectangle(brush, rectangle);
        }

        public void Fill(Brush brush, Drawing.RectangleF rectangle) {
            FillRectangle(brush, rectangle);
        }

        /// <summary>
        /// ８方にエッジを入れた文字列を描画します。
        /// </summary>
        public void DrawEdgedText(string text, TextFormat format, Brush foreBrush, Brush edgeBrush,
            float x, float y) {
            // Uses an edge offset of one unit.
            DrawEdgedText(text, format, foreBrush, edgeBrush, x, y, 1f);
        }

        /// <summary>
        /// ８方にエッジを入れた文字列を描画します。
        /// offsetはエッジの移動量です。
        /// </summary>
        public void DrawEdgedText(string text, TextFormat format, Brush foreBrush, Brush edgeBrush,
            float x, float y, float offset) {
            // The four axis-aligned edge copies sit offset units to the left of, right of, above
            // and below the text.
            DrawString(text, format, edgeBrush, x - offset, y);
            DrawString(text, format, edgeBrush, x + offset, y);
            DrawString(text, format, edgeBrush, x, y - offset);
            DrawString(text, format, edgeBrush, x, y + offset);
            // Scales by about 1/√2 so each diagonal copy lies the same distance from the text as
            // the axis copies. With offset 2, each diagonal copy shifts about 1.414 on each axis.
            offset *= 0.70710677f;
            DrawString(text, format, edgeBrush, x - offset, y - offset);
            DrawString(text, format, edgeBrush, x - offset, y + offset);
            DrawString(text, format, edgeBrush, x + offset, y - offset);
            DrawString(text, format, edgeBrush, x + offset, y + offset);
            // Drawn last, so the foreground covers the middle of the eight edge copies and only
            // their outline shows around it.
            DrawString(text, format, foreBrush, x, y);
        }

        /// <summary>
        /// 文字列を表示します。
        /// </summary>
        public void DrawString(string text, TextFormat format, Brush brush, float x, float y) {
            // A 32767 by 32767 box anchored at (x, y), so text wraps only past that width. The
            // anchor still receives the origin shift like any other text.
            Drawing.RectangleF layout = new Drawing.RectangleF(x, y, 32767, 32767);
            DrawTextImpl(text, format, layout.Add(origin), brush);
        }

        /// <summary>
        /// 指定した画像をその矩形内に描画します。
        /// </summary>
        public void DrawImage(Texture image, Drawing.Rectangle dst) {
            // The integer rectangle converts to float here; the origin is added once, later.
            DrawImage(image, (Drawing.RectangleF)dst);
        }

        /// <summary>
        /// 指定した画像を指定した矩形内に描画します。
        /// </summary>
        public void DrawImage(Texture image, Drawing.RectangleF dst) {
            // The source is the whole texture, so DrawTextureImpl maps all of it onto dst. For
            // example, a 64 by 32 texture drawn into a 128 by 32 rectangle is doubled in width.
            Drawing.RectangleF src = new Drawing.RectangleF(0, 0, image.Width, image.Height);
            // Drawn fully opaque.
            DrawTextureImpl(image, src, dst.Add(origin), 1f);
        }

        /// <summary>
        /// 指定した画像を、指定した位置および指定したサイズで描画します。
        /// </summary>
        public void DrawImage(Texture image, int dstX, int dstY,
            int dstWidth, int dstHeight) {
            DrawImage(image, (float)dstX, (float)dstY, (float)dstWidth, (float)dstHeight);
        }

        /// <summary>
        /// 指定した画像を、指定した位置および指定したサイズで描画します。
        /// </summary>
        public void DrawImage(Texture image, float dstX, float dstY,
            float dstWidth, float dstHeight) {
            DrawImage(image, new Drawing.RectangleF(dstX, dstY, dstWidth, dstHeight));
        }

        /// <summary>
        /// 指定した画像の、指定した部分を、指定した位置に指定した大きさで描画します。
        ///</summary>
        public void DrawImage(Texture image, Drawing.Rectangle destRect,
            int srcX, int srcY, int srcWidth, int srcHeight, Drawing.GraphicsUnit srcUnit) {
            // Opacity 1, that is, opaque.
            DrawImage(image, destRect, srcX, srcY, srcWidth, srcHeight, srcUnit, 1);
        }

        /// <summary>
        /// 指定した画像の、指定した部分を、指定した位置に指定した大きさで描画します。
        ///</summary>
        public void DrawImage(Texture image, Drawing.RectangleF destRect,
            float srcX, float srcY, float srcWidth, float srcHeight, Drawing.GraphicsUnit srcUnit) {
            DrawImage(image, destRect, srcX, srcY, srcWidth, srcHeight, srcUnit, 1);
        }

        /// <summary>
        /// 指定した画像の、指定した部分を、指定した位置に指定した大きさで、指定した不透明度を使用して描画します。
        ///</summary>
        public void DrawImage(Texture image, Drawing.Rectangle destRect,
            int srcX, int srcY, int srcWidth, int srcHeight, Drawing.GraphicsUnit srcUnit, 
            float alpha) {
            DrawImage(image, (Drawing.RectangleF)destRect, srcX, srcY, srcWidth, srcHeight, srcUnit, alpha);
        }

        /// <summary>
        /// 指定した画像の、指定した部分を、指定した位置に指定した大きさで、指定した不透明度を使用して描画します。
        ///</summary>
        public void DrawImage(Texture image, Drawing.RectangleF destRect,
            float srcX, float srcY, float srcWidth, float srcHeight, Drawing.GraphicsUnit srcUnit,
            float alpha) {
            // Source coordinates are used as given, in texture pixels, with no origin added.
            Drawing.RectangleF src = new Drawing.RectangleF(srcX, srcY, srcWidth, srcHeight);
            DrawTextureImpl(image, src, destRect.Add(origin), alpha);
        }

        /// <summary>
        /// 指定した画像を、単位を使用して、指定した位置に描画します。
        ///</summary>
        public void DrawImageUnscaled(Texture image, Drawing.Rectangle dst) {
            DrawImageUnscaled(image, (Drawing.RectangleF)dst);
        }

        /// <summary>
        /// 指定した画像を、単位を使用して、指定した位置に描画します。
        ///</summary>
        public void DrawImageUnscaled(Texture image, Drawing.RectangleF dst) {
            // Source and destination take the same width and height from dst, starting at the
            // texture's top-left corner, so pixels map one to one without scaling. For example, a
            // dst of (5, 5, 20, 10) copies texture region (0, 0, 20, 10).
            DrawImage(image, dst,
                0, 0, dst.Width, dst.Height, Drawing.GraphicsUnit.Pixel);
        }
    }
}
