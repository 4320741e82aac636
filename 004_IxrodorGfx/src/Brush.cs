using Drawing = System.Drawing;

namespace Ixrodor.Gfx
{
    /// <summary>
    /// ブラシ
    /// </summary>
    public abstract class Brush : DisposableImpl
    {
        /// <summary>
        /// Microsoft Direct2D 1.0 におけるブラシリソースへのポインタを取得します。
        /// (透過プロパティ用)
        /// </summary>
        internal abstract object NativeObject { get; }
    }
}
