/*
 * Wraps a System.Drawing bitmap as a Texture. GdiContext casts NativeObject back to an Image to
 * draw it, and the wrapper disposes the bitmap it was given.
 */
using Drawing = System.Drawing;

namespace Ixrodor.Gfx.Gdi
{
    internal sealed class GdiTexture : Texture
    {
        #region フィールド
        Drawing.Bitmap bitmap;
        #endregion

        #region ctor/dctor

        internal GdiTexture(Drawing.Bitmap bitmap) {
            // The texture takes ownership of this bitmap and disposes it.
            this.bitmap = bitmap;
        }

        protected override void DisposeImpl() {
            bitmap.Dispose();
        }
        #endregion

        #region Textureメンバ

        internal override object NativeObject {
            get { return bitmap; }
        }

        public override int Width {
            get { return bitmap.Width; }
        }

        /// <summary>
        /// テクスチャの高さを取得します。
        /// </summary>
        public override int Height {
            get { return bitmap.Height; }
        }
        #endregion
    }
}
