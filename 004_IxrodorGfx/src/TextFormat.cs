using Drawing = System.Drawing;

namespace Ixrodor.Gfx
{
    /// <summary>
    /// <see cref="Gfx.Device"/> 上で利用される文字書式を表します。
    /// </summary>
    public abstract class TextFormat : DisposableImpl
    {
        /// <summary>
        /// 書式の基になるフォントリソースを取得します。
        /// (透過プロパティ用)
        /// </summary>
        internal abstract object NativeObject { get; }

        /// <summary>
        /// 書体の名前を取得します。
        /// </summary>
        public abstract string FamilyName { get; }
        /// <summary>
        /// 書体のポイントサイズを取得します。
        /// </summary>
        public abstract float SizeInPoints { get; }
        /// <summary>
        /// 書式で描画される文字の高さを取得します。
        /// </summary>
        public abstract float Height { get; }
        /// <summary>
        /// 文字の太さを取得します。
        /// </summary>
        public abstract FontWeight Weight { get; }

        /// <summary>
        /// 指定された文字列が、最大の枠と書式に基づいて完全に出力される時の描画領域を幅と高さを
        /// 用いて算出します。
        /// </summary>
        public abstract Drawing.SizeF MeasureText(string text, float maxWidth, float maxHeight);
        /// <summary>
        /// 指定された文字列が出力される時の描画領域を幅と高さを用いて算出します。
        /// </summary>
        public Drawing.SizeF MeasureText(string text) {
            // float.MaxValue for both bounds places no limit, giving the size of the text laid out
            // freely.
            return MeasureText(text, float.MaxValue, float.MaxValue);
        }
    }
}
