using Drawing = System.Drawing;

namespace Ixrodor.Gfx
{
    /// <summary>
    /// ペンオブジェクト
    /// </summary>
    public abstract class Pen : DisposableImpl
    {
        /// <summary>
        /// Microsoft Direct2D 1.0 におけるペンリソースへのポインタを取得します。
        /// (透過プロパティ用)
        /// </summary>
        internal abstract object NativeObject { get; }

        /// <summary>
        /// ペンの太さを取得します。
        /// </summary>
        public abstract float Width { get; }
    }
}
