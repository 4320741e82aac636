/*
 * Wraps a System.Drawing brush so GdiContext can cast NativeObject back to it. Disposing the
 * wrapper disposes the wrapped brush.
 */
using Drawing = System.Drawing;

namespace Ixrodor.Gfx.Gdi
{
    internal sealed class GdiBrush : Brush
    {
        private Drawing.Brush brush;

        internal GdiBrush(Drawing.Brush brush) {
            this.brush = brush;
        }

        protected override void DisposeImpl() {
            brush.Dispose();
        }

        internal override object NativeObject {
            get { return brush; }
        }
    }
}
