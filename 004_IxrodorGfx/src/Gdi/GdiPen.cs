/*
 * Wraps a System.Drawing pen, exposes it as NativeObject for the casts in GdiContext, reports its
 * width, and disposes it together with the wrapper.
 */
using Drawing = System.Drawing;

namespace Ixrodor.Gfx.Gdi
{
    // ペンオブジェクトを表します。
    internal sealed class GdiPen : Pen
    {
        // フィールド
        private Drawing.Pen pen;

        // 初期化子/終了子
        public GdiPen(Drawing.Pen pen) {
            this.pen = pen;
        }

        protected override void DisposeImpl() {
            pen.Dispose();
        }

        // 透過プロパティ
        internal override object NativeObject {
            get { return pen; }
        }

        public override float Width {
            get { return pen.Width; }
        }
    }
}
