using System;
using Drawing = System.Drawing;

namespace Ixrodor.Gfx
{
    /// <summary>
    /// 描画の為のキャンパスを表します。
    /// </summary>
    public abstract class Canvas : DisposableImpl
    {
        /// <summary>
        /// Microsoft Direct3D 9 における
        /// Microsoft.DirectX.Direct3D.Surface インスタンスを操作します。
        /// (透過プロパティ用)
        /// </summary>
        internal abstract Object NativeObject { get; }

        /// <summary>
        /// 描画面の幅を取得します。
        /// </summary>
        public abstract int Width { get; }
        /// <summary>
        /// 描画面の高さを取得します。
        /// </summary>
        public abstract int Height { get; }

        /// <summary>
        /// サーフェスを作成します。
        /// </summary>
        public abstract Surface CreateSurface(bool gdiCompatible = false);

        /// <summary>
        /// 描画面のサイズを取得します。
        /// </summary>
        public Drawing.Size Size {
            // Computed on each read from Width and Height, so it follows whatever the
            // implementation reports; GdiCanvas reports the wrapped image's size.
            get { return new Drawing.Size(Width, Height); }
        }
    }
}
