using System;
using Drawing = System.Drawing;

namespace Ixrodor.Gfx.Gdi
{
    /// <summary>
    /// 描画の為のキャンパスを表します。
    /// </summary>
    internal sealed class GdiCanvas : Canvas
    {
        private readonly Drawing.Image image;

        /// <summary>
        /// Takes ownership of image; it is disposed with the canvas.
        /// </summary>
        internal GdiCanvas(Drawing.Image image) {
            this.image = image;
        }

        protected override void DisposeImpl() {
            image.Dispose();
        }

        /// <summary>
        /// 描画先となる <see cref="System.Drawing.Image"/> を取得します。
        /// (透過プロパティ用)
        /// </summary>
        internal override Object NativeObject {
            get { return image; }
        }

        /// <summary>
        /// 描画面の幅を取得します。
        /// </summary>
        public override int Width {
            get { return image.Width; }
        }
        /// <summary>
        /// 描画面の高さを取得します。
        /// </summary>
        public override int Height {
            get { return image.Height; }
        }

        /// <summary>
        /// この描画キャンバスのサーフェスへの描画を定義する <see cref="Gfx.Surface"/> を作成します。
        /// </summary>
        public override Surface CreateSurface(bool gdiCompatible) {
            // Each call creates a new Graphics over the same image, so every surface must be
            // disposed on its own.
            return new GdiSurface(this, image);
        }
    }
}
