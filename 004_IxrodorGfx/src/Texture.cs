using Drawing = System.Drawing;

namespace Ixrodor.Gfx
{
    /// <summary>
    /// テクスチャを表します。
    /// </summary>
    public abstract class Texture : DisposableImpl
    {
        /// <summary>
        /// Microsoft Direct3D 9 におけるテクスチャリソースへのポインタを取得します。
        /// このメンバは、共有リソースとして扱うのに適さないため、主にユーザが外部更新を扱う
        /// テクスチャに対して使用します。
        /// (透過プロパティ用)
        /// </summary>
        internal abstract object NativeObject { get; }

        /// <summary>
        /// テクスチャの幅を取得します。
        /// </summary>
        public abstract int Width { get; }
        /// <summary>
        /// テクスチャの高さを取得します。
        /// </summary>
        public abstract int Height { get; }

        /// <summary>
        /// テクスチャのサイズを取得します。
        /// </summary>
        public Drawing.Size Size {
            // Built from Width and Height on every read; GdiTexture takes both from its bitmap.
            get { return new Drawing.Size(Width, Height); }
        }
    }
}
